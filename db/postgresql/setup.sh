#!/usr/bin/env bash
# Installs PostgreSQL from Debian if missing, starts it, creates the database and user and loads
# the schema. Settings (env): TRS_DB_NAME, TRS_DB_USER, TRS_DB_PASSWORD, TRS_DB_PORT; TRS_DB_FRESH=1 drops
# the database first (the tests expect the installation rows of a new database: product keys, first users).
# The back end then connects with
#   ConnectionStrings__TRS50="Host=127.0.0.1;Port=5432;Database=trs;Username=trs;Password=trs"
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
db="${TRS_DB_NAME:-trs}"; user="${TRS_DB_USER:-trs}"; password="${TRS_DB_PASSWORD:-trs}"; port="${TRS_DB_PORT:-5432}"

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update
    apt-get install -y postgresql
fi

version="$(ls /usr/lib/postgresql | sort -V | tail -1)"
if ! pg_lsclusters -h | grep -q "^$version main"; then
    pg_createcluster "$version" main -p "$port"
fi
if ! pg_lsclusters -h | grep -q "^$version main .* online"; then
    pg_ctlcluster "$version" main start
fi

as_pg() { (cd / && runuser -u postgres -- "$@"); }
for _ in $(seq 1 30); do as_pg psql -p "$port" -qAtc "select 1" >/dev/null 2>&1 && break; sleep 1; done

as_pg psql -p "$port" -v ON_ERROR_STOP=1 -qAt <<SQL
DO \$\$ BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = '$user') THEN
    CREATE ROLE "$user" LOGIN PASSWORD '$password';
  END IF;
END \$\$;
SQL
if [ "${TRS_DB_FRESH:-}" = 1 ]; then
    as_pg psql -p "$port" -qc "DROP DATABASE IF EXISTS \"$db\" WITH (FORCE)"
fi
if [ -z "$(as_pg psql -p "$port" -qAtc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
    as_pg psql -p "$port" -qc "CREATE DATABASE \"$db\" OWNER \"$user\""
fi

for f in "$here"/[0-9]*.sql; do
    PGOPTIONS="-c client_min_messages=warning" PGPASSWORD="$password" psql -h 127.0.0.1 -p "$port" -U "$user" -d "$db" -v ON_ERROR_STOP=1 -q -f "$f"
done
echo "PostgreSQL $version on 127.0.0.1:$port, database $db, user $user: schema loaded"
