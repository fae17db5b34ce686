#!/usr/bin/env bash
# Stops what stubs/start.sh started.
run=${DCPS_RUN:-/tmp/dcps-run}
for f in dcps.lock smtp.pid; do
    [ -f "$run/$f" ] && kill "$(cat "$run/$f")" 2>/dev/null
    rm -f "$run/$f"
done
exit 0
