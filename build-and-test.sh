#!/bin/sh
# Builds every project of the Media Bridge and runs its tests under Mono (xvfb-run gives Windows Forms a display).
set -e
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Tests.dll
