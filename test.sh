#!/usr/bin/env bash
# Builds the solution and runs every test assembly under Mono (windows under Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Backup.slnx -v q -nologo
cd bin
MONO_IOMAP=all xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe $(ls *.Tests.dll) -noshadow
