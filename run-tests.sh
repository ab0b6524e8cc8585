#!/bin/sh
# Builds everything, starts the stand-in database (stubs/start-db.sh) and runs all tests under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build example/Example.csproj
dotnet build tests/Tests.csproj
started=$(stubs/start-db.sh)
export ANREQUEST_DB="${started#Connect string: }|tester"
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Debug/net48/Tests.dll
