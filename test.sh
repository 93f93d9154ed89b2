#!/bin/sh
# Builds everything, then runs the tests inside a fresh stubs/machine.
set -e
cd "$(dirname "$0")"
./build.sh
cp ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/* out/iTalkSync.Tests/
# The tests read and save the program's settings under the program's own configuration.
cp out/iTalkSync/iTalkSync.exe.config out/iTalkSync.Tests/xunit.console.exe.config
date > out/iTalkSync.Tests/install.log
stubs/machine mono out/iTalkSync.Tests/xunit.console.exe out/iTalkSync.Tests/iTalkSync.Tests.dll -noappdomain -parallel none "$@"
