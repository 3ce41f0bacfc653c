#!/usr/bin/env bash
# The one command: builds the stand-ins and the solution, then runs every test.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/Payload/make.sh
dotnet build mireTro.sln -c Release
dotnet test mireTro.sln -c Release --no-build
# The single-file installer that the update stand-in serves (after the tests, so its runtime-specific
# restore doesn't touch the tested build).
dotnet publish 003_mireTroInstaller/mireTro-Installer.csproj -c Release --use-current-runtime --self-contained false -p:PublishSingleFile=true -p:IncludeNativeLibrariesForSelfExtract=true -o artifacts/installer
