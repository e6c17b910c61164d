#!/usr/bin/env bash
# Builds every project of the solution and runs all tests (WinForms tests need a display: xvfb-run).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build BradaTro.slnx -nologo -v q
# Every process that loads the embedded Firebird engine runs with its fstat loop mended (stubs/Firebird).
export LD_PRELOAD="$PWD/build/bin/libfbfstat64.so"
# WinTools.Tests' embedded Firebird lock folder (its runsettings), new for each run: a stale lock file left by a
# killed run makes the embedded engine spin.
rm -rf /tmp/wintools-tests-fblock && mkdir -p /tmp/wintools-tests-fblock
# A test host that hangs (for example on a Firebird lock) fails its run after 15 minutes instead of stalling CI.
# -m:1 runs the test projects one after another: Core.Tests and Web.Tests start the services on their fixed ports.
# -noreset: Xvfb otherwise resets when its last client leaves and refuses a WinForms host's quick second connection.
xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" dotnet test BradaTro.slnx --no-build -nologo -m:1 --blame-hang-timeout 15m
