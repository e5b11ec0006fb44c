#!/usr/bin/env python3
"""Stand-in for the device-management server the agent enrolls with and syncs against
(Python 3 standard library and the openssl command), listening on localhost only.

  management_server.py PORT ONE_TIME_TOKEN OPERATIONS_FILE

POST /api/device-mgt/windows/v1.0/agent/certificate   body {"csr": base64 DER}
    401 unless the one-time-token header is ONE_TIME_TOKEN. Signs the request with this
    stand-in's own CA and answers the certificate, DER in base64; 500 when openssl refuses it.
PUT /api/device-mgt/windows/mssl/v1.0/agent/{deviceId}/pending-operations
    401 for a device that never enrolled here. An empty operationPayload is answered with the
    operations still pending (OPERATIONS_FILE holds them as a JSON list at the start). Otherwise
    each returned operation is printed as one JSON line, the COMPLETED ones leave the pending
    list, and the answer is [].
"""
import base64
import json
import os
import re
import subprocess
import sys
import tempfile
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

ENROLL_PATH = "/api/device-mgt/windows/v1.0/agent/certificate"
PENDING_PATH = re.compile(r"^/api/device-mgt/windows/mssl/v1\.0/agent/([^/]+)/pending-operations$")


def openssl(*args):
    return subprocess.run(["openssl", *args], capture_output=True, check=True).stdout


class ManagementServer(ThreadingHTTPServer):
    def __init__(self, port, token, operations_file):
        super().__init__(("localhost", port), Handler)
        self.token = token
        with open(operations_file, encoding="utf-8") as f:
            self.pending = json.load(f)
        self.enrolled = set()
        self.lock = threading.Lock()
        self.ca = tempfile.mkdtemp(prefix="management-ca-")
        self.ca_key = os.path.join(self.ca, "ca.key")
        self.ca_cert = os.path.join(self.ca, "ca.crt")
        openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-subj", "/CN=Management stand-in CA",
                "-days", "365", "-keyout", self.ca_key, "-out", self.ca_cert)

    def sign(self, csr_der):
        """Returns the device id (the request's CN) and the signed certificate, DER."""
        with tempfile.TemporaryDirectory() as work:
            csr = os.path.join(work, "device.csr")
            with open(csr, "wb") as f:
                f.write(csr_der)
            subject = openssl("req", "-inform", "DER", "-in", csr, "-noout", "-subject", "-nameopt", "RFC2253")
            device = re.search(r"CN=((?:[^,\\]|\\.)*)", subject.decode().strip()).group(1)
            certificate = openssl("x509", "-req", "-inform", "DER", "-in", csr, "-CA", self.ca_cert,
                                  "-CAkey", self.ca_key, "-CAcreateserial", "-days", "365", "-outform", "DER")
        return device, certificate


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path != ENROLL_PATH:
            return self.answer(404)
        if self.headers.get("one-time-token") != self.server.token:
            return self.answer(401)
        try:
            device, certificate = self.server.sign(base64.b64decode(self.body()["csr"]))
        except (ValueError, KeyError, AttributeError, subprocess.CalledProcessError):
            return self.answer(500)
        with self.server.lock:
            self.server.enrolled.add(device)
        self.answer(200, base64.b64encode(certificate))

    def do_PUT(self):
        match = PENDING_PATH.match(self.path)
        if not match:
            return self.answer(404)
        if match.group(1) not in self.server.enrolled:
            return self.answer(401)
        returned = self.body().get("operationPayload") or []
        with self.server.lock:
            if not returned:
                answer = self.server.pending
            else:
                for operation in returned:
                    print(json.dumps(operation), flush=True)
                completed = {op["id"] for op in returned if op.get("status") == "COMPLETED"}
                self.server.pending = [op for op in self.server.pending if op["id"] not in completed]
                answer = []
        self.answer(200, json.dumps(answer).encode(), "application/json")

    def body(self):
        return json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")

    def answer(self, status, body=b"", content_type="text/plain"):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    if len(sys.argv) != 4:
        sys.exit(__doc__)
    ManagementServer(int(sys.argv[1]), sys.argv[2], sys.argv[3]).serve_forever()
