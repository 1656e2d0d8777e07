-- Stand-in for SQL Server, not SQL Server itself: what every database that the stand-in serves
-- holds. User tables go to schema dbo (the stand-in's search_path is dbo, sys, public); the
-- catalog that the project's T-SQL reads is computed from PostgreSQL's own, in schema sys.
-- Loaded into template1 and into the existing databases by stubs/start; safe to load again.
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
DO $$ BEGIN CREATE DOMAIN sys.tinyint AS smallint CHECK (VALUE BETWEEN 0 AND 255); EXCEPTION WHEN duplicate_object THEN NULL; END $$;
CREATE TABLE IF NOT EXISTS sys.synonyms (name text NOT NULL, base_object_name text);

-- master..sysdatabases: the stand-in turns master..x into x.
CREATE OR REPLACE VIEW sys.sysdatabases AS
    SELECT datname::text AS name, oid::int AS dbid, (pg_stat_file('base/' || oid || '/PG_VERSION', true)).modification::timestamp AS crdate
    FROM pg_database WHERE NOT datistemplate;

-- INFORMATION_SCHEMA: the stand-in turns that qualifier into information_schema_tsql, which
-- lists user objects only, as SQL Server's does.
CREATE SCHEMA IF NOT EXISTS information_schema_tsql;
CREATE OR REPLACE VIEW information_schema_tsql.tables AS
    SELECT * FROM information_schema.tables WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'information_schema_tsql', 'sys');
CREATE OR REPLACE VIEW information_schema_tsql.columns AS
    SELECT * FROM information_schema.columns WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'information_schema_tsql', 'sys');
CREATE OR REPLACE VIEW information_schema_tsql.key_column_usage AS
    SELECT * FROM information_schema.key_column_usage WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'information_schema_tsql', 'sys');

-- QUOTENAME, and T-SQL's + on strings, that the project's SQL builds a qualified name with.
CREATE OR REPLACE FUNCTION sys.quotename(name text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
    SELECT '[' || replace(name, ']', ']]') || ']'
$$;
DO $$ BEGIN CREATE OPERATOR sys.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat); EXCEPTION WHEN duplicate_function THEN NULL; END $$;

-- OBJECT_ID: a table or view, else a constraint; [bracketed] parts (]] for ]) and case as T-SQL takes them.
CREATE OR REPLACE FUNCTION sys.object_id(object_name text) RETURNS oid LANGUAGE sql STABLE AS $$
    SELECT coalesce(to_regclass(lower(replace(regexp_replace(replace(object_name, ']]', chr(1)), '\[([^\]]*)\]', '"\1"', 'g'), chr(1), ']')))::oid,
                    (SELECT min(oid) FROM pg_constraint WHERE lower(conname) = lower(object_name)))
$$;

CREATE OR REPLACE FUNCTION sys.objectproperty(id oid, property text) RETURNS int LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN lower(property) = 'isprimarykey'
                THEN (EXISTS (SELECT FROM pg_constraint WHERE contype = 'p' AND (oid = id OR conindid = id)))::int END
$$;

-- COLUMNPROPERTY for what PostgreSQL can answer; NULL for the rest.
CREATE OR REPLACE FUNCTION sys.columnproperty(id oid, column_name text, property text) RETURNS int LANGUAGE sql STABLE AS $$
    SELECT CASE lower(property)
               WHEN 'allowsnull' THEN (NOT a.attnotnull)::int
               WHEN 'columnid' THEN a.attnum::int
               WHEN 'iscomputed' THEN (a.attgenerated <> '')::int
               WHEN 'isidentity' THEN (a.attidentity <> '' OR pg_get_serial_sequence(id::regclass::text, a.attname) IS NOT NULL)::int
           END
    FROM pg_attribute a WHERE a.attrelid = id AND a.attname = column_name AND a.attnum > 0 AND NOT a.attisdropped
$$;

-- sysindexes: one heap row (indid 0) per table, holding its row count.
CREATE OR REPLACE FUNCTION sys.table_rows(id oid) RETURNS int LANGUAGE plpgsql STABLE AS $$
DECLARE
    result int;
BEGIN
    EXECUTE format('SELECT count(*) FROM %s', id::regclass) INTO result;
    RETURN result;
END
$$;
CREATE OR REPLACE VIEW sys.sysindexes AS
    SELECT c.oid AS id, 0 AS indid, sys.table_rows(c.oid) AS rows FROM pg_class c WHERE c.relkind IN ('r', 'p');

-- fn_listextendedproperty: COMMENT ON TABLE / COLUMN stands for MS_Description; NULL (T-SQL
-- default) means every object at that level.
CREATE OR REPLACE FUNCTION sys.fn_listextendedproperty(property_name text, level0type text, level0name text, level1type text, level1name text, level2type text, level2name text)
RETURNS TABLE (objtype text, objname text, name text, value text) LANGUAGE sql STABLE AS $$
    SELECT 'TABLE', c.relname::text, 'MS_Description', d.description
    FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace JOIN pg_description d ON d.objoid = c.oid AND d.classoid = 'pg_class'::regclass AND d.objsubid = 0
    WHERE level2type IS NULL AND lower(level1type) = 'table' AND lower(n.nspname) = lower(level0name) AND (level1name IS NULL OR lower(c.relname) = lower(level1name))
      AND coalesce(property_name, 'MS_Description') = 'MS_Description'
    UNION ALL
    SELECT 'COLUMN', a.attname::text, 'MS_Description', d.description
    FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace JOIN pg_attribute a ON a.attrelid = c.oid
         JOIN pg_description d ON d.objoid = c.oid AND d.classoid = 'pg_class'::regclass AND d.objsubid = a.attnum
    WHERE lower(level2type) = 'column' AND lower(level1type) = 'table' AND lower(n.nspname) = lower(level0name) AND lower(c.relname) = lower(level1name)
      AND (level2name IS NULL OR lower(a.attname) = lower(level2name)) AND coalesce(property_name, 'MS_Description') = 'MS_Description'
$$;

-- sys.dm_exec_describe_first_result_set: the columns of a query (the stand-in has translated
-- its T-SQL names), read from a temporary view of it.
CREATE OR REPLACE FUNCTION sys.dm_exec_describe_first_result_set(tsql text, params text, browse_information_mode int)
RETURNS TABLE (is_hidden boolean, column_ordinal int, name text, is_nullable boolean, system_type_id int, system_type_name text, max_length int, "precision" int, scale int)
LANGUAGE plpgsql AS $$
BEGIN
    DROP VIEW IF EXISTS pg_temp.describe_first_result_set;
    EXECUTE 'CREATE TEMP VIEW describe_first_result_set AS ' || tsql;
    RETURN QUERY
        SELECT false, a.attnum::int, a.attname::text, NOT a.attnotnull, a.atttypid::int, format_type(a.atttypid, a.atttypmod),
               a.attlen::int, information_schema._pg_numeric_precision(a.atttypid, a.atttypmod), information_schema._pg_numeric_scale(a.atttypid, a.atttypmod)
        FROM pg_attribute a WHERE a.attrelid = 'pg_temp.describe_first_result_set'::regclass AND a.attnum > 0 ORDER BY a.attnum;
    DROP VIEW pg_temp.describe_first_result_set;
END
$$;
