#!/usr/bin/env bash
# Installs what it needs, builds TeldeRen_Library, TeldeRen and the Chukeh stand-in, builds the test database and runs the tests.
set -euo pipefail
source "$(cd "$(dirname "$0")" && pwd)/prepare.sh"
cd "$ROOT"
su postgres -c "psql -qc 'DROP DATABASE IF EXISTS \"TeldeRen_Test\" WITH (FORCE)'" >/dev/null
create_database TeldeRen_Test
dotnet build tests/TeldeRen.Tests.csproj -nologo -v q >/dev/null
# The HTTP tests visit the site as start.sh starts it, on its own port.
export TELDEREN_PORT=8091
trap 'bash "$ROOT/start.sh" stop' EXIT
bash start.sh "$TELDEREN_PORT" >/dev/null
set +e
mono "$(dotnet nuget locals global-packages -l | sed "s/^global-packages: //")xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/TeldeRen.Tests.dll -parallel none | tee /tmp/telderen-tests.log
status=${PIPESTATUS[0]}
set -e
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/telderen-tests.log | tail -1)
read -r total errors failed skipped <<<"$(echo "$summary" | grep -o '[0-9]\+' | tr '\n' ' ')"
echo "$((total - errors - failed - skipped)) passed, $((failed + errors)) failed"
exit "$status"
