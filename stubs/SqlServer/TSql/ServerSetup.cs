// Part of the SQL Server stand-in: prepares each PostgreSQL database once (on its first connection)
// with what T-SQL expects to find: schema dbo (first on the search path), the sys catalog views the
// project reads (databases, schemas, tables, objects, indexes, columns), the T-SQL built-ins that
// PostgreSQL lacks (DATEADD, DATEDIFF, DATEPART, SYSUTCDATETIME, GETDATE, GETUTCDATE, NEWID,
// SCOPE_IDENTITY, LEN, OBJECT_ID, COL_LENGTH, DB_ID, DB_NAME, SCHEMA_ID, FULLTEXTSERVICEPROPERTY),
// string concatenation with + and bit literals 0/1 (integer to boolean without a cast).
using System;
using System.Collections.Concurrent;
using Npgsql;

namespace Microsoft.Data.SqlClient.TSql
{
    internal static class ServerSetup
    {
        private const int Version = 4;
        private static readonly ConcurrentDictionary<string, bool> Done = new ConcurrentDictionary<string, bool>();

        // A database dropped and created again under the same name needs its setup again.
        public static void Forget(string database)
        {
            foreach (var k in Done.Keys)
                if (k.EndsWith("/" + database, StringComparison.Ordinal)) Done.TryRemove(k, out _);
        }

        public static void Ensure(NpgsqlConnection conn)
        {
            var key = conn.Host + ":" + conn.Port + "/" + conn.Database;
            if (Done.ContainsKey(key)) return;
            using (var cmd = new NpgsqlCommand("SELECT to_regproc('public.tsql_standin_version') IS NOT NULL", conn))
            {
                if ((bool)cmd.ExecuteScalar())
                {
                    using (var v = new NpgsqlCommand("SELECT public.tsql_standin_version()", conn))
                        if (Convert.ToInt32(v.ExecuteScalar()) == Version) { Done[key] = true; return; }
                }
            }
            using (var cmd = new NpgsqlCommand("SELECT pg_advisory_lock(7310000731)", conn)) cmd.ExecuteNonQuery();
            try
            {
                // In the script, OBJECT_ID gives NULL for any name starting with '#' or 'tempdb.',
                // where SQL Server resolves temporary tables. Its type filter knows only U, V, PK
                // and UQ, so codes such as P give NULL. sys.objects lists only tables and views,
                // as U or V, while SQL Server also lists procedures, constraints and other
                // objects. sys.indexes reports every index as NONCLUSTERED, and sys.databases
                // reports a fixed compatibility level of 160.
                using (var cmd = new NpgsqlCommand(Script.Replace("@VERSION@", Version.ToString()), conn)) cmd.ExecuteNonQuery();
            }
            finally
            {
                using (var cmd = new NpgsqlCommand("SELECT pg_advisory_unlock(7310000731)", conn)) cmd.ExecuteNonQuery();
            }
            conn.ReloadTypes();   // citext was just created in this database
            Done[key] = true;
        }

        /// <summary>
        /// SCOPE_IDENTITY here returns lastval(), the last value any sequence gave in the session,
        /// even one from a trigger or another scope, unlike SQL Server, which gives the last
        /// identity inserted in the current scope. FULLTEXTSERVICEPROPERTY ignores its argument and
        /// always returns 0, and both full-text catalog views are always empty. DATEPART weekday
        /// always counts Sunday as 1, ignoring SET DATEFIRST.
        /// </summary>
        private const string Script = @"
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE EXTENSION IF NOT EXISTS citext WITH SCHEMA public;

-- bit columns are boolean: let 0/1 stand for false/true as on SQL Server (needs a superuser role).
DO $$ BEGIN
  UPDATE pg_cast SET castcontext = 'i' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
EXCEPTION WHEN insufficient_privilege THEN NULL;
END $$;

-- 'a' + 'b'
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
    CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
  END IF;
END $$;

CREATE OR REPLACE FUNCTION public.sysutcdatetime() RETURNS timestamp LANGUAGE sql STABLE AS $f$ SELECT (statement_timestamp() AT TIME ZONE 'UTC') $f$;
CREATE OR REPLACE FUNCTION public.getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS $f$ SELECT (statement_timestamp() AT TIME ZONE 'UTC') $f$;
CREATE OR REPLACE FUNCTION public.sysdatetime() RETURNS timestamp LANGUAGE sql STABLE AS $f$ SELECT statement_timestamp()::timestamp $f$;
CREATE OR REPLACE FUNCTION public.getdate() RETURNS timestamp LANGUAGE sql STABLE AS $f$ SELECT statement_timestamp()::timestamp $f$;
CREATE OR REPLACE FUNCTION public.sysdatetimeoffset() RETURNS timestamptz LANGUAGE sql STABLE AS $f$ SELECT statement_timestamp() $f$;
CREATE OR REPLACE FUNCTION public.newid() RETURNS uuid LANGUAGE sql VOLATILE AS $f$ SELECT gen_random_uuid() $f$;
CREATE OR REPLACE FUNCTION public.scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS $f$
BEGIN RETURN lastval()::numeric; EXCEPTION WHEN object_not_in_prerequisite_state THEN RETURN NULL; END $f$;
CREATE OR REPLACE FUNCTION public.len(text) RETURNS int LANGUAGE sql IMMUTABLE AS $f$ SELECT length(rtrim($1)) $f$;
CREATE OR REPLACE FUNCTION public.datalength(text) RETURNS int LANGUAGE sql IMMUTABLE AS $f$ SELECT octet_length($1) $f$;
CREATE OR REPLACE FUNCTION public.datalength(bytea) RETURNS int LANGUAGE sql IMMUTABLE AS $f$ SELECT octet_length($1) $f$;
CREATE OR REPLACE FUNCTION public.fulltextserviceproperty(text) RETURNS int LANGUAGE sql IMMUTABLE AS $f$ SELECT 0 $f$;

CREATE OR REPLACE FUNCTION public.dateadd(unit text, n numeric, d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $f$
SELECT CASE
  WHEN lower(unit) IN ('year','yy','yyyy') THEN d + make_interval(years => trunc(n)::int)
  WHEN lower(unit) IN ('quarter','qq','q') THEN d + make_interval(months => 3 * trunc(n)::int)
  WHEN lower(unit) IN ('month','mm','m') THEN d + make_interval(months => trunc(n)::int)
  WHEN lower(unit) IN ('week','wk','ww') THEN d + trunc(n) * interval '7 days'
  WHEN lower(unit) IN ('day','dd','d','dayofyear','dy','y','weekday','dw','w') THEN d + trunc(n) * interval '1 day'
  WHEN lower(unit) IN ('hour','hh') THEN d + trunc(n) * interval '1 hour'
  WHEN lower(unit) IN ('minute','mi','n') THEN d + trunc(n) * interval '1 minute'
  WHEN lower(unit) IN ('second','ss','s') THEN d + trunc(n) * interval '1 second'
  WHEN lower(unit) IN ('millisecond','ms') THEN d + trunc(n) * interval '1 millisecond'
  WHEN lower(unit) IN ('microsecond','mcs') THEN d + trunc(n) * interval '1 microsecond'
END $f$;

CREATE OR REPLACE FUNCTION public.datediff(unit text, a timestamp, b timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $f$
SELECT (CASE
  WHEN lower(unit) IN ('year','yy','yyyy') THEN extract(year from b) - extract(year from a)
  WHEN lower(unit) IN ('quarter','qq','q') THEN (extract(year from b) - extract(year from a)) * 4 + extract(quarter from b) - extract(quarter from a)
  WHEN lower(unit) IN ('month','mm','m') THEN (extract(year from b) - extract(year from a)) * 12 + extract(month from b) - extract(month from a)
  WHEN lower(unit) IN ('week','wk','ww') THEN (date_trunc('week', b + interval '1 day')::date - date_trunc('week', a + interval '1 day')::date) / 7
  WHEN lower(unit) IN ('day','dd','d','dayofyear','dy','y') THEN b::date - a::date
  WHEN lower(unit) IN ('hour','hh') THEN (extract(epoch from date_trunc('hour', b)) - extract(epoch from date_trunc('hour', a))) / 3600
  WHEN lower(unit) IN ('minute','mi','n') THEN (extract(epoch from date_trunc('minute', b)) - extract(epoch from date_trunc('minute', a))) / 60
  WHEN lower(unit) IN ('second','ss','s') THEN extract(epoch from date_trunc('second', b)) - extract(epoch from date_trunc('second', a))
  WHEN lower(unit) IN ('millisecond','ms') THEN round((extract(epoch from date_trunc('milliseconds', b)) - extract(epoch from date_trunc('milliseconds', a))) * 1000)
  WHEN lower(unit) IN ('microsecond','mcs') THEN round((extract(epoch from b) - extract(epoch from a)) * 1000000)
END)::int $f$;

CREATE OR REPLACE FUNCTION public.datepart(unit text, d timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $f$
SELECT (CASE
  WHEN lower(unit) IN ('year','yy','yyyy') THEN extract(year from d)
  WHEN lower(unit) IN ('quarter','qq','q') THEN extract(quarter from d)
  WHEN lower(unit) IN ('month','mm','m') THEN extract(month from d)
  WHEN lower(unit) IN ('dayofyear','dy','y') THEN extract(doy from d)
  WHEN lower(unit) IN ('day','dd','d') THEN extract(day from d)
  WHEN lower(unit) IN ('week','wk','ww') THEN (extract(doy from d)::int + extract(dow from date_trunc('year', d))::int - 1) / 7 + 1
  WHEN lower(unit) IN ('weekday','dw','w') THEN extract(dow from d) + 1
  WHEN lower(unit) IN ('hour','hh') THEN extract(hour from d)
  WHEN lower(unit) IN ('minute','mi','n') THEN extract(minute from d)
  WHEN lower(unit) IN ('second','ss','s') THEN floor(extract(second from d))
  WHEN lower(unit) IN ('millisecond','ms') THEN floor(extract(milliseconds from d))::int % 1000
END)::int $f$;

-- '[dbo].[Users]', 'dbo.Users', 'Users', 'db.dbo.Users' -> 'dbo.users'
CREATE OR REPLACE FUNCTION public.tsql_objname(name text) RETURNS text LANGUAGE sql IMMUTABLE AS $f$
SELECT lower(array_to_string(p[greatest(1, array_length(p, 1) - 1):array_length(p, 1)], '.'))
FROM (SELECT array_remove(string_to_array(replace(replace(replace(name, '[', ''), ']', ''), '""', ''), '.'), '') AS p) s $f$;

CREATE OR REPLACE FUNCTION public.object_id(name text, type text DEFAULT NULL) RETURNS int LANGUAGE sql STABLE AS $f$
SELECT c.oid::int FROM pg_class c
WHERE name NOT LIKE '#%' AND name NOT LIKE 'tempdb.%'
  AND c.oid = to_regclass(public.tsql_objname(name))
  AND (type IS NULL
       OR upper(trim(type)) = 'U' AND c.relkind IN ('r', 'p')
       OR upper(trim(type)) = 'V' AND c.relkind = 'v'
       OR upper(trim(type)) IN ('PK', 'UQ') AND c.relkind = 'i') $f$;

CREATE OR REPLACE FUNCTION public.col_length(tbl text, col text) RETURNS int LANGUAGE sql STABLE AS $f$
SELECT (CASE WHEN a.atttypmod > 4 THEN (a.atttypmod - 4) * (CASE WHEN t.typcategory = 'S' THEN 2 ELSE 1 END)
             WHEN a.attlen > 0 THEN a.attlen ELSE -1 END)::int
FROM pg_attribute a JOIN pg_type t ON t.oid = a.atttypid
WHERE a.attrelid = to_regclass(public.tsql_objname(tbl)) AND a.attname = lower(col) AND a.attnum > 0 AND NOT a.attisdropped $f$;

CREATE OR REPLACE FUNCTION public.db_id(name text DEFAULT NULL) RETURNS int LANGUAGE sql STABLE AS $f$
SELECT oid::int FROM pg_database
WHERE datname = coalesce(CASE WHEN lower(name) = 'master' THEN 'postgres' ELSE name END, current_database()) $f$;
CREATE OR REPLACE FUNCTION public.db_name(id int DEFAULT NULL) RETURNS text LANGUAGE sql STABLE AS $f$
SELECT CASE WHEN datname = 'postgres' THEN 'master' ELSE datname END FROM pg_database
WHERE oid = coalesce(id::oid, (SELECT oid FROM pg_database WHERE datname = current_database())) $f$;
CREATE OR REPLACE FUNCTION public.schema_id(name text DEFAULT NULL) RETURNS int LANGUAGE sql STABLE AS $f$
SELECT oid::int FROM pg_namespace WHERE nspname = lower(coalesce(name, 'dbo')) $f$;
CREATE OR REPLACE FUNCTION public.schema_name(id int DEFAULT NULL) RETURNS text LANGUAGE sql STABLE AS $f$
SELECT nspname::text FROM pg_namespace WHERE oid = coalesce(id::oid, (SELECT oid FROM pg_namespace WHERE nspname = 'dbo')) $f$;

CREATE OR REPLACE VIEW sys.databases AS
SELECT (CASE WHEN d.datname = 'postgres' THEN 'master' ELSE d.datname END)::public.citext AS name,
       d.oid::int AS database_id,
       coalesce(substring(o.opts from 'is_broker_enabled=([^;]*)'), '0') IN ('1', 'true') AS is_broker_enabled,
       coalesce(substring(o.opts from 'service_broker_guid=([^;]*)'), md5('broker:' || d.oid::text))::uuid AS service_broker_guid,
       coalesce(substring(o.opts from 'RECOVERY=([^;]*)'), 'SIMPLE') AS recovery_model_desc,
       coalesce(substring(o.opts from 'USER_ACCESS=([^;]*)'), 'MULTI_USER') AS user_access_desc,
       coalesce(substring(o.opts from 'READ_COMMITTED_SNAPSHOT=([^;]*)'), 'OFF') = 'ON' AS is_read_committed_snapshot_on,
       coalesce(substring(o.opts from 'UPDATEABILITY=([^;]*)'), 'READ_WRITE') = 'READ_ONLY' AS is_read_only,
       coalesce(substring(o.opts from 'STATE=([^;]*)'), 'ONLINE') AS state_desc,
       0 AS state, 160 AS compatibility_level, d.datcollate::text AS collation_name, o.opts AS options
FROM pg_database d CROSS JOIN LATERAL (SELECT coalesce(shobj_description(d.oid, 'pg_database'), '') AS opts) o
WHERE NOT d.datistemplate;

CREATE OR REPLACE VIEW sys.schemas AS
SELECT nspname::public.citext AS name, oid::int AS schema_id, nspowner::int AS principal_id FROM pg_namespace;

CREATE OR REPLACE VIEW sys.objects AS
SELECT c.relname::public.citext AS name, c.oid::int AS object_id, c.relnamespace::int AS schema_id,
       (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::text AS type,
       (CASE c.relkind WHEN 'v' THEN 'VIEW' ELSE 'USER_TABLE' END)::text AS type_desc
FROM pg_class c WHERE c.relkind IN ('r', 'p', 'v');

CREATE OR REPLACE VIEW sys.tables AS
SELECT name, object_id, schema_id, type, type_desc FROM sys.objects WHERE type = 'U';

CREATE OR REPLACE VIEW sys.indexes AS
SELECT ic.relname::public.citext AS name, i.indrelid::int AS object_id, i.indexrelid::int AS index_id,
       i.indisunique AS is_unique, i.indisprimary AS is_primary_key, (i.indpred IS NOT NULL) AS has_filter,
       pg_get_expr(i.indpred, i.indrelid) AS filter_definition, 'NONCLUSTERED'::text AS type_desc
FROM pg_index i JOIN pg_class ic ON ic.oid = i.indexrelid;

CREATE OR REPLACE VIEW sys.columns AS
SELECT a.attname::public.citext AS name, a.attrelid::int AS object_id, a.attnum::int AS column_id,
       NOT a.attnotnull AS is_nullable, (a.attidentity <> '') AS is_identity, (a.attgenerated <> '') AS is_computed,
       (CASE WHEN a.atttypmod > 4 THEN a.atttypmod - 4 ELSE a.attlen END)::smallint AS max_length
FROM pg_attribute a WHERE a.attnum > 0 AND NOT a.attisdropped;

-- INFORMATION_SCHEMA.TABLES / COLUMNS with names compared case-insensitively, as under SQL Server.
CREATE OR REPLACE VIEW sys.information_schema_tables AS
SELECT table_catalog::public.citext AS table_catalog, table_schema::public.citext AS table_schema, table_name::public.citext AS table_name,
       (CASE WHEN table_type = 'VIEW' THEN 'VIEW' ELSE 'BASE TABLE' END)::text AS table_type
FROM information_schema.tables WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'sys');
CREATE OR REPLACE VIEW sys.information_schema_columns AS
SELECT table_catalog::public.citext AS table_catalog, table_schema::public.citext AS table_schema, table_name::public.citext AS table_name,
       column_name::public.citext AS column_name, ordinal_position::int AS ordinal_position, column_default::text AS column_default,
       is_nullable::text AS is_nullable, data_type::text AS data_type, character_maximum_length::int AS character_maximum_length
FROM information_schema.columns WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'sys');

CREATE OR REPLACE VIEW sys.fulltext_catalogs AS SELECT NULL::public.citext AS name, NULL::int AS fulltext_catalog_id WHERE false;
CREATE OR REPLACE VIEW sys.fulltext_indexes AS SELECT NULL::int AS object_id, NULL::int AS fulltext_catalog_id WHERE false;

GRANT USAGE ON SCHEMA sys, dbo TO PUBLIC;
GRANT SELECT ON ALL TABLES IN SCHEMA sys TO PUBLIC;
GRANT ALL ON SCHEMA dbo TO PUBLIC;

CREATE OR REPLACE FUNCTION public.tsql_standin_version() RETURNS int LANGUAGE sql IMMUTABLE AS $f$ SELECT @VERSION@ $f$;
";
    }
}
