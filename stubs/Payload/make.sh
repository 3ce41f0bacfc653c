#!/usr/bin/env bash
# Lays out the installer's payload folder (artifacts/payload, which mireTro-Installer.csproj
# embeds): the version and release notes from here, plugin.zip zipped from plugin/ (a stand-in
# for the simulator plugin package), and, when a path is given, the client executable.
# Usage: bash stubs/Payload/make.sh [CLIENT_FILE]
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
out="$here/../../artifacts/payload"
rm -rf "$out" && mkdir -p "$out"
cp "$here/version.txt" "$here/release-notes.md" "$out/"
(cd "$here/plugin" && python3 -c "import shutil; shutil.make_archive('$out/plugin', 'zip', '.')")
if [ $# -gt 0 ]; then cp "$1" "$out/client"; fi
echo "payload in $out: $(ls "$out" | tr '\n' ' ')"
