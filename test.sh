#!/usr/bin/env bash
# Builds every project of the solution and runs all tests (WinForms tests need a display: xvfb-run).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build BradaTro.slnx -nologo -v q
xvfb-run -a dotnet test BradaTro.slnx --no-build -nologo
