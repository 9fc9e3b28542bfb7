#!/usr/bin/env bash
# Builds the solution and the serial shim, then runs the tests under Mono. Needs the MariaDB server
# and user that the README names.
set -e
cd "$(dirname "$0")/.."
dotnet build Monitor.sln
gcc -shared -fPIC -o stubs/devices/libserialshim.so stubs/devices/serialshim.c -ldl
LD_PRELOAD="$PWD/stubs/devices/libserialshim.so" mono \
  "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Debug/net48/Tests.dll -parallel none -noshadow
