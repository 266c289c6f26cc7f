#!/usr/bin/env bash
# Installs FreeRDP 3 (library, shadow server, winpr-hash) from the bookworm-backports suite, whose line is derived
# from this machine's own apt sources, and the X tools that the RDP tests use; then builds the native RDP library
# stand-in (libDaldevelRdp.so) with cmake. Called by scripts/test.sh.
set -euo pipefail
cd "$(dirname "$0")"
pkgs="cmake gcc libc6-dev pkg-config freerdp3-dev freerdp3-shadow-x11 winpr3-utils xvfb x11-xserver-utils xdotool"
if ! dpkg -s $pkgs >/dev/null 2>&1; then
    list=/etc/apt/sources.list.d/bookworm-backports.sources
    if ! grep -rqs 'bookworm-backports' /etc/apt/sources.list /etc/apt/sources.list.d/; then
        if ls /etc/apt/sources.list.d/*.sources >/dev/null 2>&1 \
            && grep -hqs '^Suites:.*\bbookworm\b' /etc/apt/sources.list.d/*.sources; then
            # deb822: copy the first stanza that names the bookworm suite, with the suite changed
            awk 'BEGIN { RS = ""; ORS = "\n\n" } /(^|\n)Suites:[^\n]*[ \t]bookworm([ \t\n]|$)/ {
                     sub(/^Suites:[^\n]*/, "Suites: bookworm-backports")
                     gsub(/\nSuites:[^\n]*/, "\nSuites: bookworm-backports"); print; exit }' \
                /etc/apt/sources.list.d/*.sources > "$list"
        else
            grep -hE '^deb\s.*\sbookworm\s' /etc/apt/sources.list /etc/apt/sources.list.d/*.list 2>/dev/null | head -n 1 \
                | sed -E 's/\sbookworm\s/ bookworm-backports /' > "${list%.sources}.list"
            rm -f "$list"
        fi
    fi
    apt-get -o DPkg::Lock::Timeout=600 update
    DEBIAN_FRONTEND=noninteractive apt-get -o DPkg::Lock::Timeout=600 install -y --no-install-recommends \
        -t bookworm-backports $pkgs
fi
cmake -S . -B build -DCMAKE_BUILD_TYPE=Release >/dev/null
cmake --build build -j 2
