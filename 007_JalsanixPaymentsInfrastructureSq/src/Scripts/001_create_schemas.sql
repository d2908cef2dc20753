/* Esquemas de la base de pagos: pay (pagos de todos los proveedores) y evo (configuración y bitácora Evo). */
IF SCHEMA_ID('pay') IS NULL EXEC('CREATE SCHEMA pay');
GO
IF SCHEMA_ID('evo') IS NULL EXEC('CREATE SCHEMA evo');
GO
