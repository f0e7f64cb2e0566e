#!/usr/bin/env bash
# Builds every part into out/ (with the kernel32 stand-in beside the programs), then the tests,
# and runs the tests under mono. Usage: ./build.sh [--no-tests]
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p out
gcc -shared -fPIC -O2 -Wall -o out/libkernel32.so stubs/kernel32/kernel32.c
mcs -out:aahAlarmPublisher.exe stubs/aahAlarmPublisher/aahAlarmPublisher.cs
dotnet build ElleLix.slnx -nologo -v quiet
[ "${1:-}" = "--no-tests" ] && exit 0
dotnet build tests/Tests.csproj -nologo -v quiet
# -noappdomain: the tests run in the runner's own domain, since Mono at times hangs for ever unloading
# a test domain whose timers are still running.
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)
MONO_IOMAP=all PATH="$PWD/stubs:$PATH" mono "$runner/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow -noappdomain -parallel none
