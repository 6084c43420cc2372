#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:PORT/ (8080 unless given): installs what it needs, starts PostgreSQL,
# creates the database TeldeRen from the scripts when it isn't there, builds, then starts fastcgi-mono-server4
# and nginx in the background. `bash start.sh stop` stops them.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/.run"
stop() {
    for pid in "$RUN"/*.pid; do [ -f "$pid" ] && { kill "$(cat "$pid")" 2>/dev/null || true; rm -f "$pid"; }; done
    return 0
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
PORT="${1:-8080}"
FASTCGI=$((PORT + 1000))
source "$ROOT/prepare.sh"
create_database TeldeRen
stop
mkdir -p "$RUN/nginx"
SITE="$ROOT/TeldeRen"
sed -e "s|@PORT@|$PORT|; s|@FASTCGI@|$FASTCGI|; s|@SITE@|$SITE|; s|@RUN@|$RUN|g" "$ROOT/nginx.conf" > "$RUN/nginx.conf"
nohup fastcgi-mono-server4 /applications=/:"$SITE"/ /socket=tcp:127.0.0.1:$FASTCGI > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf"
for i in $(seq 1 60); do
    curl -fs -o /dev/null "http://127.0.0.1:$PORT/Default.aspx" && break
    sleep 1
done
echo "TeldeRen: http://127.0.0.1:$PORT/ (first administrator: admin, password admin; stop: bash start.sh stop)"
