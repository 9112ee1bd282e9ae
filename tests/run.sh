#!/usr/bin/env bash
# Builds HotlineCore, its stand-ins and tests, starts the services the tests use, runs the tests
# under mono and stops the services.
set -eu
cd "$(dirname "$0")/.."
dotnet build tests/HotlineCore.Tests.csproj -nologo -v q
dotnet build stubs/SqlServer/SqlServerStandIn.csproj -nologo -v q
. stubs/services.sh
set +e
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Debug/net48/HotlineCore.Tests.dll -noshadow -xml "$work/results.xml"
rc=$?
grep -o '<assembly [^>]*' "$work/results.xml" | sed -E 's/.* passed="([0-9]+)" failed="([0-9]+)".*/\1 passed, \2 failed/'
exit $rc
