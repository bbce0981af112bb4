#!/bin/bash
# Rebuilds the placeholder models (models.mgcb) into src/Content with MGCB 3.8.3.
# MGCB's bundled libassimp needs glibc 2.38, so a copy of the tool is run against
# Debian's libassimp5 (apt-get install libassimp5).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
root="$(cd "$here/../.." && pwd)"
cd "$root"
dotnet tool restore > /dev/null
tool="${NUGET_PACKAGES:-$HOME/.nuget/packages}/dotnet-mgcb/3.8.3/tools/net8.0/any"
assimp="$(ls /usr/lib/*-linux-gnu/libassimp.so.5 | head -n 1)"
copy="$here/obj/mgcb"
rm -rf "$copy"
mkdir -p "$copy"
cp -r "$tool/." "$copy/"
ln -sf "$assimp" "$copy/libassimp.so"
cd "$here"
dotnet "$copy/mgcb.dll" /@:models.mgcb /outputDir:"$root/src/Content" /intermediateDir:"$here/obj" /rebuild
