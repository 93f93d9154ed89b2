#!/bin/sh
# Builds the program, its tests and the stand-ins under stubs/, then installs: the install crumb
# (install.log) is written beside the built exe, as the installer does.
set -e
cd "$(dirname "$0")"
dotnet build iTalkSync.slnx -nologo -v q
mkdir -p out/user32
gcc -shared -fPIC -o out/user32/libuser32.so stubs/user32/user32.c
ln -sf libuser32.so out/user32/libuser32.dll.so
date > out/iTalkSync/install.log
