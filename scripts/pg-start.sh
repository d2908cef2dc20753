#!/usr/bin/env bash
# Starts a local PostgreSQL 15 on 127.0.0.1:${PGPORT:-5432} (the SQL Server stand-in's back end, stubs/SqlServer).
# Idempotent: does nothing when it already answers.
set -e
PGPORT=${PGPORT:-5432}
PGDATA=${PGDATA:-/tmp/enterprise-pgdata}
BIN=/usr/lib/postgresql/15/bin
if pg_isready -h 127.0.0.1 -p "$PGPORT" -q 2>/dev/null; then exit 0; fi
if [ ! -x "$BIN/initdb" ]; then apt-get update -q >/dev/null; apt-get install -y -q postgresql >/dev/null; fi
if [ ! -s "$PGDATA/PG_VERSION" ]; then
  mkdir -p "$PGDATA"; chown postgres:postgres "$PGDATA"
  echo postgres > /tmp/enterprise-pgpass; chown postgres /tmp/enterprise-pgpass
  su postgres -c "$BIN/initdb -D $PGDATA -U postgres --auth=md5 --pwfile=/tmp/enterprise-pgpass -E UTF8 --locale=C.UTF-8" >/dev/null
fi
su postgres -c "$BIN/pg_ctl -D $PGDATA -o '-c listen_addresses=127.0.0.1 -p $PGPORT -c max_connections=300 -k /tmp' -l $PGDATA/server.log -w start" >/dev/null
