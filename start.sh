#!/usr/bin/env bash
# Starts the app on the device stand-in (stubs/Device) against the Azure stand-in server (stubs/AzureManagement) on
# a free local port. Type commands (tap, type, menu, row, back, open <file>, screen, quit ...) on stdin.
# MAM_DEVICE_DATA: the phone's data folder (default ~/.mam-device); MAM_SERVER_LOG: the server's request log.
set -euo pipefail
cd "$(dirname "$0")"
APP=Elnono.MobileAzureManager.Droid
for project in $APP/Elnono.MobileAzureManager.Droid.csproj stubs/AzureManagement/AzureManagement.csproj stubs/Device/Device.csproj; do
  if ! out=$(dotnet build "$project" -nologo -v q -clp:ErrorsOnly 2>&1); then
    echo "$out" >&2
    echo "start.sh: building $project failed" >&2
    exit 1
  fi
done

url_file=$(mktemp)
log=${MAM_SERVER_LOG:-${TMPDIR:-/tmp}/mam-azure-server.log}
dotnet stubs/AzureManagement/bin/Debug/net10.0/AzureManagement.dll 0 >"$url_file" 2>"$log" &
server=$!
trap 'kill "$server" 2>/dev/null; wait "$server" 2>/dev/null || true; rm -f "$url_file"' EXIT
url=
for _ in $(seq 300); do
  url=$(head -n 1 "$url_file")
  [ -n "$url" ] && break
  kill -0 "$server" 2>/dev/null || { cat "$log" >&2; echo "start.sh: the Azure stand-in did not start" >&2; exit 1; }
  sleep 0.1
done
[ -n "$url" ] || { echo "start.sh: the Azure stand-in gave no address" >&2; exit 1; }
echo "Azure stand-in at $url (log: $log)" >&2

export MAM_SERVICE_URL="$url" MAM_SIGNIN_URL="${url}signin" MAM_DEVICE_DATA="${MAM_DEVICE_DATA:-$HOME/.mam-device}"
status=0
dotnet stubs/Device/bin/Debug/net10.0/Device.dll "$APP/bin/Debug/net10.0/Elnono.MobileAzureManager.Droid.dll" || status=$?
exit "$status"
