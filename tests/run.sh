#!/usr/bin/env bash
# Builds the solution and runs every test assembly under Mono (GUI tests need a display: xvfb-run).
# The stand-ins the tests talk to are started first by `bash stubs/start.sh`.
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all DCPS_SCAN_INPUT=${DCPS_SCAN_INPUT:-${DCPS_RUN:-/tmp/dcps-run}/scan-input}
dotnet build DocumentCapture.slnx -nologo -v q || exit 1
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
passed=0; failed=0; skipped=0; status=0
for dll in tests/*/bin/Debug/net48/*.Tests.dll tests/*/bin/Debug/net48/*.Tests.exe; do
    [ -f "$dll" ] || continue
    out=$(timeout 900 xvfb-run -a mono "$runner" "$dll" -parallel none 2>&1); rc=$?
    echo "$out" | tail -n 40
    line=$(echo "$out" | grep -E "Total: [0-9]+" | tail -n 1)
    if [ -z "$line" ]; then echo "no summary from $dll"; status=1; failed=$((failed+1)); continue; fi
    t=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/'); e=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
    f=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/'); s=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
    passed=$((passed+t-f-s)); failed=$((failed+f+e)); skipped=$((skipped+s))
    [ "$rc" -ne 0 ] && status=1
done
echo "$passed passed, $failed failed, $skipped skipped"
[ "$failed" -eq 0 ] || status=1
exit $status
