#!/usr/bin/env bash
# Lays out a stand-in X-Plane 12 folder for the installer's locate step: Resources/plugins and
# the X-Plane-x86_64 executable the locator checks, listed in ~/.x-plane/x-plane_install_12.txt.
# Usage: bash stubs/Payload/xplane.sh [FOLDER]   (default ~/X-Plane 12)
set -euo pipefail
dir="${1:-$HOME/X-Plane 12}"
mkdir -p "$dir/Resources/plugins" "$HOME/.x-plane"
printf '#!/bin/sh\necho "stand-in X-Plane"\n' > "$dir/X-Plane-x86_64"
chmod +x "$dir/X-Plane-x86_64"
echo "$dir" >> "$HOME/.x-plane/x-plane_install_12.txt"
echo "stand-in X-Plane folder: $dir"
