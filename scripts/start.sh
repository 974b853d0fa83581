#!/usr/bin/env bash
# Builds and starts the whole program: PostgreSQL with the project's schema (db/schema.sql), the SQL Server
# stand-in (stubs/TdsServer), and the app under fastcgi-mono-server4 behind nginx, inside Xvfb. Prints the
# base URL once the app answers. ICSDB_NAME picks the database (default icsdb); ICSDB_FRESH=1 loads it anew.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD
db=${ICSDB_NAME:-icsdb}
mkdir -p run
scripts/stop.sh
dotnet build src/WebApiDCS.csproj -nologo -v q
dotnet build stubs/TdsServer/TdsServer.csproj -nologo -v q

pg_ctlcluster 15 main start > /dev/null 2>&1 || true
pgsql() { su postgres -c "psql -qtA -v ON_ERROR_STOP=1" <<< "$1"; }
[ "$(pgsql "SELECT 1 FROM pg_roles WHERE rolname = 'dcs'")" = 1 ] || pgsql "CREATE ROLE dcs LOGIN PASSWORD 'dcs'"
[ "${ICSDB_FRESH:-0}" = 1 ] && pgsql "DROP DATABASE IF EXISTS $db"
if [ "$(pgsql "SELECT 1 FROM pg_database WHERE datname = '$db'")" != 1 ]; then
    pgsql "CREATE DATABASE $db OWNER dcs"
    PGPASSWORD=dcs psql -h 127.0.0.1 -U dcs -d "$db" -q -v ON_ERROR_STOP=1 -f db/schema.sql
fi

cd run
PG_CONNECTION="Host=127.0.0.1;Username=dcs;Password=dcs;Database=$db" setsid dotnet ../stubs/TdsServer/bin/Debug/net10.0/TdsServer.dll > tds.log 2>&1 &
echo $! > tds.pid
setsid xvfb-run -a fastcgi-mono-server4 --applications=/:"$root/src" --socket=tcp:127.0.0.1:9124 > fastcgi.log 2>&1 &
echo $! > fastcgi.pid
setsid nginx -p "$root/" -c deploy/nginx.conf > nginx.log 2>&1 &
echo $! > nginx.pid

for _ in $(seq 120); do
    if curl -sf -o /dev/null http://127.0.0.1:8090/api/Home/GetRoleChanges; then
        echo "http://127.0.0.1:8090/"
        exit 0
    fi
    sleep 1
done
echo "the app did not answer; see run/*.log" >&2
exit 1
