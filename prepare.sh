#!/usr/bin/env bash
# Installs what the site and its tests need (Debian packages), starts PostgreSQL, creates the database
# role and builds TeldeRen_Library, TeldeRen and the Chukeh stand-in. Sourced by test.sh and start.sh.
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export MONO_IOMAP=all
PACKAGES="mono-complete mono-fastcgi-server4 nginx-light postgresql libgdiplus ffmpeg catdoc"
missing=""
for p in $PACKAGES; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

pg_ctlcluster 15 main start >/dev/null 2>&1 || pg_ctlcluster 15 main status >/dev/null
for i in $(seq 1 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
# The role of App.Config's connection string.
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='telderen'\"" | grep -q 1 \
    || su postgres -c "psql -qc \"CREATE ROLE telderen LOGIN CREATEDB PASSWORD 'telderen'\""

# create_database NAME: builds the database NAME from the four scripts (GO lines removed), if it isn't there.
create_database() {
    export PGPASSWORD=telderen
    if ! psql -h 127.0.0.1 -U telderen -d postgres -qtAc "SELECT 1 FROM pg_database WHERE datname='$1'" | grep -q 1; then
        for script in DataBaseCreate DataBaseTable DataBaseInit; do
            db="$1"; [ "$script" = DataBaseCreate ] && db=postgres
            sed -e '/^[Gg][Oo]\s*$/d' -e "s/\\\$DataBaseName\\\$/$1/g" "$ROOT/TeldeRen/Data/$script.txt" \
                | psql -h 127.0.0.1 -U telderen -d "$db" -q -v ON_ERROR_STOP=1 >/dev/null
        done
    fi
}

(cd "$ROOT" && dotnet build TeldeRen_Library/TeldeRen_Library.csproj -nologo -v q && dotnet build TeldeRen/TeldeRen.csproj -nologo -v q) >/dev/null
