#!/usr/bin/env bash
# Builds the library, its tests and example, starts the stand-in of stubs/ and, under Xvfb,
# runs the tests (./run.sh), or runs the example add-in (./run.sh example APP REVIT VERSION) on
# this display, under Xvfb where there is none.
set -eu
cd "$(dirname "$0")"
dotnet build tests -nologo -v q
dotnet build example -nologo -v q
runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
home=$(mktemp -d)
export HOME=$home MONO_IOMAP=all
. stubs/start.sh
trap 'kill $STUB_PID; rm -rf "$home"' EXIT
if [ "${1:-}" = example ]; then
  shift
  example=example/bin/Debug/net48/Example.exe
  if [ -n "${DISPLAY:-}" ]; then mono $example "$@"; else xvfb-run -a mono $example "$@"; fi
else
  xvfb-run -a mono "$runner" tests/bin/Debug/net48/Obrorio.Tests.dll -parallel none -noappdomain
fi
