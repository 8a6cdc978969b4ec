#!/bin/bash
# Builds every part and runs all tests under Mono.
set -e
cd "$(dirname "$0")"
dotnet build TSU.slnx
export MONO_IOMAP=all
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/Tests.dll
