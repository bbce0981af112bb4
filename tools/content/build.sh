#!/bin/sh
# Rebuilds every placeholder file in src/Content: blank .png textures and silent sound .xnb files
# (gen.py), the shared silent song audio (sox) and the SpriteFont .xnb files (MGCB, Content.mgcb).
# Needs: python3, sox + libsox-fmt-base, dotnet, libfreetype6 libfreetype-dev fontconfig fonts-dejavu-core.
# Usage, from anywhere: sh tools/content/build.sh
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=$(cd "$here/../.." && pwd)/src/Content
obj=$(mktemp -d)
trap 'rm -rf "$obj"' EXIT
python3 "$here/gen.py" "$out"
sox -R -n -r 44100 -c 2 "$out/Audio/silence.ogg" trim 0 1.0
cd "$here"
dotnet tool restore >/dev/null
dotnet mgcb /@:Content.mgcb /workingDir:"$here" /outputDir:"$out" /intermediateDir:"$obj"
