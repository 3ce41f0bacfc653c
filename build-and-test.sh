#!/usr/bin/env bash
# The one command: builds the stand-ins and the solution, then runs every test.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/Payload/make.sh
dotnet build mireTro.sln -c Release
dotnet test mireTro.sln -c Release --no-build
