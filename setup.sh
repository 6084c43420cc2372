#!/usr/bin/env bash
# The setup: lays the site out in TARGET as the setup's file copy would (TeldeRen with its bin/), then runs the
# installer's custom action (TeldeRen_Library) in the installer host's stand-in (stubs/InstallHost) against the
# SQL Server stand-in (stubs/SqlServer, on 127.0.0.1:1433, running the scripts on PostgreSQL), which it stops after.
# Usage: bash setup.sh TARGET DATABASE
set -euo pipefail
source "$(cd "$(dirname "$0")" && pwd)/prepare.sh"
TARGET="$(mkdir -p "$1" && cd "$1" && pwd)"
DATABASE="$2"
cp -r "$ROOT/TeldeRen/." "$TARGET/"
(cd "$ROOT" && dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q && dotnet build stubs/InstallHost/InstallHost.csproj -nologo -v q) >/dev/null
mkdir -p "$ROOT/.run"
mono "$ROOT/stubs/SqlServer/bin/Debug/net48/SqlServer.exe" > "$ROOT/.run/sqlserver.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
for i in $(seq 1 60); do (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.5; done
mono "$ROOT/stubs/InstallHost/bin/Debug/net48/InstallHost.exe" "$ROOT/TeldeRen_Library/bin/Debug/net48/TeldeRen_Library.dll" \
    /server=127.0.0.1 /user=telderen /pwd=telderen /database="$DATABASE" /targetdir="$TARGET/"
