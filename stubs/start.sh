#!/usr/bin/env bash
# Starts the agent here, on the stand-ins: builds the service and the Win32 stand-in library,
# starts the management stand-in in the background and the service under mono-service, with
# stubs/ (netsh.exe, cmd.exe) on PATH and the Win32 stand-in library on LD_LIBRARY_PATH.
#
#   stubs/start.sh [OPERATIONS_FILE]        (default: stubs/operations.json)
#
# PORT (default 8280) and TOKEN (default: random) set the management stand-in's port and
# one-time token; NETSH_WLAN_INTERFACES names the WLAN data netsh.exe prints.
set -euo pipefail
stubs=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$stubs")
operations=$(realpath "${1:-$stubs/operations.json}")
port=${PORT:-8280}
token=${TOKEN:-$(openssl rand -hex 12)}
service=$root/Io.Prilavo.Windows.Agent.Background.Service/bin/Debug/net48
run=$stubs/run

dotnet build "$root/PrilavoWindowsAgent.sln" -nologo -v quiet
for library in kernel32 wtsapi32 advapi32 userenv; do
    gcc -shared -fPIC -o "$stubs/win32/lib$library.so" "$stubs/win32/win32.c"
done
mkdir -p "$run"
export PATH="$stubs:$PATH"
export LD_LIBRARY_PATH="$stubs/win32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

python3 "$stubs/management_server.py" "$port" "$token" "$operations" \
    >"$run/operations.log" 2>"$run/management_server.log" &
echo $! >"$run/management_server.pid"
mono-service -d:"$service" -l:"$run/service.lock" "$service/Io.Prilavo.Windows.Agent.Background.Service.exe"
for _ in $(seq 30); do
    (exec 3<>/dev/tcp/localhost/8733) 2>/dev/null && break
    sleep 1
done

cat <<EOF
Management stand-in: http://localhost:$port, one-time token $token, operations from $operations
Service log: $service/C:/Prilavo/ServiceEventData.txt

Hand the service its values as the UI app does:
  python3 $stubs/ui_app.py start $token http://localhost:$port http://localhost:$port device-1 Vendor.AgentUI_pfn
Within two sync ticks (30 s each) it enrolls, then runs the pending operations; the operations
it sends back are in $run/operations.log.

Stop both:
  kill \$(cat $run/service.lock) \$(cat $run/management_server.pid)
EOF
