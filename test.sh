#!/usr/bin/env bash
# Builds everything, then runs all tests under Mono with the xunit console runner.
set -e
cd "$(dirname "$0")"
dotnet build PowerCast.slnx
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/Power_Cast.Tests/bin/Debug/net48/Power_Cast.Tests.dll \
  tests/PowerCastUpdater.Tests/bin/Debug/net48/PowerCastUpdater.Tests.dll
