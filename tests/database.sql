-- The PostgreSQL test database of tests/DatabaseTests.cs, made by .ci/run (run again, it changes nothing).
-- psql variables: dbname, user, password. Run as the postgres superuser:
--   runuser -u postgres -- psql -v ON_ERROR_STOP=1 -v dbname=taldario_test -v user=taldario -v password=taldario_pw < tests/database.sql
SELECT format('CREATE ROLE %I LOGIN', :'user') WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = :'user') \gexec
SELECT format('ALTER ROLE %I PASSWORD %L', :'user', :'password') \gexec
SELECT format('CREATE DATABASE %I OWNER %I', :'dbname', :'user') WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = :'dbname') \gexec
\connect :"dbname"
SET ROLE :"user";

CREATE TABLE IF NOT EXISTS customers (id integer PRIMARY KEY, name text NOT NULL, city text NOT NULL);
INSERT INTO customers VALUES (1, 'Ada', 'Leeds'), (2, 'Bo', 'York'), (3, 'Cy', 'Leeds') ON CONFLICT (id) DO NOTHING;

CREATE OR REPLACE VIEW city_customers AS SELECT city, count(*) AS customer_count FROM customers GROUP BY city;

CREATE OR REPLACE FUNCTION customers_in_city(p_city text, p_limit integer) RETURNS SETOF customers
    LANGUAGE sql AS 'SELECT * FROM customers WHERE city = p_city ORDER BY id LIMIT p_limit';

CREATE OR REPLACE PROCEDURE add_customer(p_id integer, p_name text, p_city text)
    LANGUAGE sql AS 'INSERT INTO customers VALUES (p_id, p_name, p_city)';

CREATE OR REPLACE PROCEDURE move_city(p_city text, p_new_city text)
    LANGUAGE sql AS 'UPDATE customers SET city = p_new_city WHERE city = p_city';
