#!/usr/bin/env python3
"""Stand-in for the agent's UI app: each command is one SOAP 1.1 call to the service's WCF
endpoint (BasicHttpBinding), at SERVICE_URI or http://localhost:8733/PrilavoWindowsAgentService.

  ui_app.py start TOKEN GATEWAY MANAGEMENT DEVICEID PFN
  ui_app.py auth
  ui_app.py focus TITLE PID

Prints the HTTP status; a fault is printed and exits 1.
"""
import os
import sys
import urllib.error
import urllib.request
from xml.sax.saxutils import escape

OPERATIONS = {
    "start": ("StartService", ["token", "gatewayUri", "managementUri", "deviceId", "packageFamilyName"]),
    "auth": ("AuthenticateWithoutToken", []),
    "focus": ("NotifyWindowFocusChange", ["appTitle", "processId"]),
}


def main(argv):
    if not argv or argv[0] not in OPERATIONS or len(argv) - 1 != len(OPERATIONS[argv[0]][1]):
        sys.exit(__doc__)
    operation, names = OPERATIONS[argv[0]]
    parameters = "".join(f"<{name}>{escape(value)}</{name}>" for name, value in zip(names, argv[1:]))
    envelope = ('<s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/"><s:Body>'
                f'<{operation} xmlns="http://tempuri.org/">{parameters}</{operation}>'
                '</s:Body></s:Envelope>')
    request = urllib.request.Request(
        os.environ.get("SERVICE_URI", "http://localhost:8733/PrilavoWindowsAgentService"),
        data=envelope.encode("utf-8"),
        headers={"Content-Type": "text/xml; charset=utf-8",
                 "SOAPAction": f'"http://tempuri.org/IBackgroundServiceConnector/{operation}"'})
    try:
        with urllib.request.urlopen(request, timeout=30) as response:
            print(response.status, operation)
    except urllib.error.HTTPError as fault:
        print(fault.code, operation, fault.read().decode("utf-8", "replace"))
        return 1
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
