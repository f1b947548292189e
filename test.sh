#!/usr/bin/env bash
# Builds the solution and runs each test assembly under Mono (windows under Xvfb), one process
# each; fails when any of them fails.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Backup.slnx -v q -nologo || exit 1
cd bin
failed=0
for t in *.Tests.dll; do
  MONO_IOMAP=all xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe "$t" -noshadow || failed=1
done
exit $failed
