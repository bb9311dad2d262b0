#!/bin/sh
# Builds every project of the Media Bridge, starts the cloud stand-in on this machine, and runs the tests
# under Mono (xvfb-run gives Windows Forms a display).
set -e
cd "$(dirname "$0")"
dotnet build stubs/CloudStandIn/CloudStandIn.csproj
dotnet build tests/Tests.csproj
dotnet stubs/CloudStandIn/bin/Debug/net10.0/CloudStandIn.dll --urls http://127.0.0.1:5080 \
    --ClientId bridge-client --ClientSecret bridge-secret > cloud-stand-in.log 2>&1 &
trap "kill $!" EXIT
for i in $(seq 60); do curl -s -o /dev/null http://127.0.0.1:5080/ && break; sleep 0.5; done
status=0
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/bin/Debug/net48/Tests.dll > tests.log 2>&1 || status=$?
cat tests.log
# xunit's summary as the plain closing line: N passed, N failed, N skipped
awk '/Tests  Total:/ { gsub(",", ""); print "Tests: " $3 - $5 - $7 - $9 " passed, " $5 + $7 " failed, " $9 " skipped" }' tests.log
exit $status
