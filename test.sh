#!/usr/bin/env bash
# Builds the solution and runs all tests under Mono (in a virtual X display, for the WinForms tests).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Teltario.sln -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll "$@"
