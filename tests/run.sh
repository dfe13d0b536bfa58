#!/bin/bash
# Builds every part and runs all tests under Mono (the windowed ones under Xvfb).
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build ObroVik.slnx -c Debug -nologo -v quiet
RUNNER=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
# the tests keep Mono's registry (HKCU under HOME, HKLM/HKCR under MONO_REGISTRY_PATH) in a folder of their own
T=$(mktemp -d)
HOME=$T/home MONO_REGISTRY_PATH=$T/reg xvfb-run -a mono "$RUNNER" tests/ObroVik.Tests/bin/Debug/ObroVik.Tests.dll -parallel none -noshadow "$@"
