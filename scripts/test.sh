#!/usr/bin/env bash
# The README's command: installs what the tests need (Debian packages listed in scripts/apt-packages.txt),
# builds the whole solution (examples included) and runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
pkgs=$(grep -v '^\s*#' scripts/apt-packages.txt | xargs || true)
if [ -n "$pkgs" ] && ! dpkg -s $pkgs >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $pkgs
fi
stubs/DaldevelRdp/setup.sh
dotnet build Daldevel.sln
dotnet test Daldevel.sln --no-build
