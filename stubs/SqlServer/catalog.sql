-- Stand-in for SQL Server, not SQL Server itself: what every database that the stand-in serves
-- holds. User tables go to schema dbo (the stand-in's search_path is dbo, sys, public); the
-- catalog that the project's T-SQL reads is computed from PostgreSQL's own, in schema sys.
-- Loaded into template1 and into the existing databases by stubs/start; safe to load again.
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
DO $$ BEGIN CREATE DOMAIN sys.tinyint AS smallint CHECK (VALUE BETWEEN 0 AND 255); EXCEPTION WHEN duplicate_object THEN NULL; END $$;
