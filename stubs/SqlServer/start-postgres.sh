#!/usr/bin/env bash
# SQL Server stand-in (stubs/SqlServer): starts the local PostgreSQL 15 (scripts/pg-start.sh) and
# prepares the login the project's connection strings name (003 FrmConfiguracion:
# uid=sa;pwd=YOUR_SA_PASSWORD) as a PostgreSQL role that may create databases and set their options.
# Where PostgreSQL listens and the role used for Integrated Security come from SQLSERVER_STANDIN_PG
# (default Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres).
set -e
ROOT="$(cd "$(dirname "$0")/../.." && pwd)"
bash "$ROOT/scripts/pg-start.sh"
PGPORT=${PGPORT:-5432}
SQL="DO \$\$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'sa') THEN
    CREATE ROLE sa LOGIN SUPERUSER PASSWORD 'YOUR_SA_PASSWORD';
  END IF;
END \$\$;"
PGPASSWORD=${PGPASSWORD:-postgres} psql -h 127.0.0.1 -p "$PGPORT" -U postgres -d postgres -v ON_ERROR_STOP=1 -q -c "$SQL"
