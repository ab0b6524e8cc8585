#!/bin/sh
# Stand-in for the Oracle server: starts a throwaway PostgreSQL cluster on 127.0.0.1:$DB_PORT with a
# login role, a database and a schema all named $DB_USER, loaded with AnRequest/sql/recipient.sql
# and a few sample recipients. Settings: DB_PORT (5433), DB_USER (app), DB_PASSWORD (secret), DB_DIR.
set -e
PORT=${DB_PORT:-5433} USER_NAME=${DB_USER:-app} PASSWORD=${DB_PASSWORD:-secret}
DIR=${DB_DIR:-/tmp/anrequest-pg-$PORT}
BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
ROOT=$(cd "$(dirname "$0")/.." && pwd)
as_owner() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

[ -f "$DIR/data/postmaster.pid" ] && as_owner "$BIN/pg_ctl" -D "$DIR/data" -m immediate stop >/dev/null || true
rm -rf "$DIR" && mkdir -p "$DIR"
[ "$(id -u)" = 0 ] && chown postgres "$DIR"
as_owner "$BIN/initdb" -D "$DIR/data" -U postgres --auth-local=trust --auth-host=scram-sha-256 >/dev/null
as_owner "$BIN/pg_ctl" -D "$DIR/data" -l "$DIR/log" -w \
  -o "-p $PORT -k $DIR -c listen_addresses=127.0.0.1" start >/dev/null

psql() { command psql -X -q -v ON_ERROR_STOP=1 -h "$DIR" -p "$PORT" "$@"; }
psql -U postgres -v name="$USER_NAME" -v pw="$PASSWORD" <<'SQL'
CREATE ROLE :"name" LOGIN PASSWORD :'pw';
CREATE DATABASE :"name" OWNER :"name";
SQL
psql -U "$USER_NAME" -c "CREATE SCHEMA \"$USER_NAME\"" -f "$ROOT/AnRequest/sql/recipient.sql" \
  -c '\copy recipient from stdin' <<'DATA'
Alice
Bob
Carol
DATA
echo "Connect string: 127.0.0.1:$PORT/$USER_NAME|$USER_NAME|$PASSWORD|$(echo "$USER_NAME" | tr a-z A-Z)"
