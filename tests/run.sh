#!/usr/bin/env bash
# Builds the program and runs the tests under Mono and Xvfb against the stand-in server,
# which it starts first (stubs/server/start.sh) and stops after.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/stubs/server/start.sh" || exit 1
MONO_IOMAP=all timeout 1800 xvfb-run -a dotnet test "$root/tests/EFaktureLinkRS.Tests"
rc=$?
bash "$root/stubs/server/stop.sh"
exit $rc
