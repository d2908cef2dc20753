#!/usr/bin/env bash
# Stand-in for the point-of-sale (PDV) database the payments service reads (PdvDbName, default
# BdPdv): only the parameter table PdvPrm with the daily close time PdvPrm_HorCie ("HH:mm"),
# which the service's SQL notifier job reads (SELECT * FROM PdvPrm). Created on the local
# PostgreSQL as stubs/SqlServer names things: the database keeps its name, tables and columns are
# lower case. Idempotent. Close time: $PDV_CLOSE_TIME (default 23:00).
set -e
export PGPASSWORD=${PGPASSWORD:-postgres}
PSQL="psql -h 127.0.0.1 -p ${PGPORT:-5432} -U postgres -v ON_ERROR_STOP=1 -qtA"
DB=${PDV_DB_NAME:-BdPdv}
if [ -z "$($PSQL -d postgres -c "SELECT 1 FROM pg_database WHERE datname = '$DB'")" ]; then
  $PSQL -d postgres -c "CREATE DATABASE \"$DB\""
fi
$PSQL -d "$DB" -c "CREATE TABLE IF NOT EXISTS pdvprm (pdvprm_horcie varchar(5) NOT NULL);
INSERT INTO pdvprm (pdvprm_horcie) SELECT '${PDV_CLOSE_TIME:-23:00}' WHERE NOT EXISTS (SELECT 1 FROM pdvprm);"
