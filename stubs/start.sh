#!/usr/bin/env bash
# Starts, on 127.0.0.1 only, what the tests and a manual try talk to: the scan service itself (under
# mono-service) and the stand-ins for outside servers. Logs and pid files go to $DCPS_RUN (default /tmp/dcps-run).
set -uo pipefail
cd "$(dirname "$0")/.."
root=$(pwd)
run=${DCPS_RUN:-/tmp/dcps-run}
mkdir -p "$run"
export MONO_IOMAP=all
# The scanner stand-in scans the page images of this folder (the tests put theirs there).
export DCPS_SCAN_INPUT=${DCPS_SCAN_INPUT:-$run/scan-input}
mkdir -p "$DCPS_SCAN_INPUT"

# SMTP: Debian python3-aiosmtpd, printing each message it receives into smtp.log.
if ! [ -f "$run/smtp.pid" ] || ! kill -0 "$(cat "$run/smtp.pid")" 2>/dev/null; then
    /usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Debugging >"$run/smtp.log" 2>&1 &
    echo $! >"$run/smtp.pid"
fi

# Printer: CUPS with cups-pdf queues.
bash stubs/cups-setup.sh

# The service: DCPServerService.exe from bin/, with its .config beside it.
if ! [ -f "$run/dcps.lock" ] || ! kill -0 "$(cat "$run/dcps.lock")" 2>/dev/null; then
    rm -f "$run/dcps.lock"
    (cd "$root/bin" && mono-service -l:"$run/dcps.lock" "$root/bin/DCPServerService.exe" >"$run/service.log" 2>&1)
    for i in $(seq 1 60); do
        ss -ltn | grep -q "127.0.0.1:8731" && break
        sleep 1
    done
fi
echo "service and stand-ins started (logs in $run)"
