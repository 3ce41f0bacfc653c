#!/usr/bin/env bash
# The one command: builds the stand-ins and the solution, then runs every test.
set -euo pipefail
cd "$(dirname "$0")"
# The installer's payload: the client published as one executable (it stands in for the AppImage),
# the plugin stand-in, version and release notes; the installer's build embeds it.
dotnet publish Quamerio.Miretro/mireTro.csproj -c Release --use-current-runtime --self-contained false -p:PublishSingleFile=true -p:IncludeNativeLibrariesForSelfExtract=true -o artifacts/client
bash stubs/Payload/make.sh artifacts/client/mireTro
dotnet build mireTro.sln -c Release
dotnet test mireTro.sln -c Release --no-build
# The single-file installer that the update stand-in serves (after the tests, so its runtime-specific
# restore doesn't touch the tested build).
dotnet publish mireTro.Installer/mireTro-Installer.csproj -c Release --use-current-runtime --self-contained false -p:PublishSingleFile=true -p:IncludeNativeLibrariesForSelfExtract=true -o artifacts/installer
