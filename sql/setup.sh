#!/usr/bin/env bash
# Installs PostgreSQL and its ODBC driver when missing, starts the cluster, creates the role and
# database wm (password wm) when missing and loads sql/*.sql in order. Run as root; safe to rerun.
set -euo pipefail
cd "$(dirname "$0")"

if ! dpkg -s postgresql unixodbc odbc-postgresql >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql unixodbc odbc-postgresql
fi

service postgresql start
for _ in $(seq 1 30); do
    pg_isready -q -h 127.0.0.1 -p 5432 && break
    sleep 1
done

as_postgres() { runuser -u postgres -- "$@"; }

if [ "$(as_postgres psql -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'wm'")" != 1 ]; then
    as_postgres psql -v ON_ERROR_STOP=1 -c "CREATE ROLE wm LOGIN PASSWORD 'wm'"
fi
if [ "$(as_postgres psql -tAc "SELECT 1 FROM pg_database WHERE datname = 'wm'")" != 1 ]; then
    as_postgres createdb -O wm wm
fi

for f in [0-9]*.sql; do
    PGPASSWORD=wm PGOPTIONS="-c client_min_messages=warning" psql -h 127.0.0.1 -p 5432 -U wm -d wm -q -v ON_ERROR_STOP=1 -f "$f"
done
