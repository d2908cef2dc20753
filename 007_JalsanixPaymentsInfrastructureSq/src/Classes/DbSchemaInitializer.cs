/*
 * Creates or attaches two SQL Server databases and brings their schemas up to date.
 * InitializeAsync runs the payments path first and the auth path only after it returns true. The
 * payments path returns true or throws, while the auth path logs its errors and returns false. For
 * payments, a master connection makes sure the database exists. Then embedded .sql resources whose
 * leading number is not yet in SchemaVersion are applied in name order, one transaction each, and
 * an AES key row is seeded when none is active. For auth, fixed idempotent SQL creates the
 * database, sets its options only on first creation, and creates or extends its tables and
 * indexes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Jalsanix.Payments.Abstractions.Interfaces;

namespace Jalsanix.Payments.Infrastructure.SqlServer.Classes;

/// <summary>
/// Holds no state beyond the injected logger and configuration. Every call re-reads configuration
/// and opens its own connections, so calling again skips what already exists.
/// </summary>
public class DbSchemaInitializer(ILogger<DbSchemaInitializer> logger, IConfiguration configuration) : IDbSchemaInitializer
{
    private readonly ILogger<DbSchemaInitializer> _logger = logger;
    private readonly IConfiguration _configuration = configuration;

    /// <summary>
    /// The &amp;&amp; short-circuits, so auth setup runs only if the payments step returns true.
    /// Because the payments step either returns true or throws, an exception there propagates from
    /// here and the auth database is never touched.
    /// </summary>
    public async Task<bool> InitializeAsync() => await EnsurePaymentsDatabaseAsync() && await EnsureAuthDatabaseAsync();

    public async Task<bool> EnsurePaymentsDatabaseAsync()
    {
        try
        {
            // The fallback name applies only when the PaymentsDbName key is absent (null), not
            // when it is set to an empty string.
            var dbName = _configuration["PaymentsDbName"] ?? "BDPayments_Pdv";
            _logger.LogInformation("Checking database {dbName}", dbName);
            
            // ConnectionStrings:Payments takes precedence over ConnectionStrings:MSSqlConnection.
            // Only server, credentials and other settings are used, because the catalog is
            // replaced below.
            string? connectionStringMaster = _configuration["ConnectionStrings:Payments"] ?? _configuration["ConnectionStrings:MSSqlConnection"];
            if (string.IsNullOrEmpty(connectionStringMaster))
            {
                throw new System.Exception("Connection string not found.");
            }
            
            // The catalog is forced to master because the target database may not exist yet, and
            // opening a connection to a missing catalog would fail.
            var masterBuilder = new SqlConnectionStringBuilder(connectionStringMaster) { InitialCatalog = "master" };
            var masterConnectionString = masterBuilder.ConnectionString;
            
            // DbPath is the folder for the file pair. With a database named X the files are
            // X_Data.mdf and X_Log.ldf inside it.
            var dbPath = _configuration["DbPath"] ?? @"C:\JalsanixBD\Svc";
            var dataFilePath = Path.Combine(dbPath, $"{dbName}_Data.mdf");
            var logFilePath = Path.Combine(dbPath, $"{dbName}_Log.ldf");

            // This master connection serves only the existence check and the create or attach. It
            // is disposed before the target database is opened.
            await using (var masterConnection = new SqlConnection(masterConnectionString))
            {
                await masterConnection.OpenAsync();

                // First we ensure the database itself exists
                await EnsureDatabaseExistsAsync(masterConnection, dbName, dataFilePath, logFilePath);
            }

            // Now we connect to the target database
            var dbConnectionStringBuilder = new SqlConnectionStringBuilder(masterConnectionString);
            // The builder starts from the master string, so every other setting is kept and only
            // the catalog changes.
            dbConnectionStringBuilder.InitialCatalog = dbName;
            var dbConnectionString = dbConnectionStringBuilder.ConnectionString;

            await using var connection = new SqlConnection(dbConnectionString);
            await connection.OpenAsync();

            // Create SchemaVersion table if not exists
            string sqlSchemaVersion = @"IF OBJECT_ID('[dbo].[SchemaVersion]', 'U') IS NULL
BEGIN
	CREATE TABLE [dbo].[SchemaVersion]
	(
		Id int identity(1,1) primary key,
		Version int not null,
		AppliedAtUtc datetime2(0) not null default sysutcdatetime(),
        ScriptName nvarchar(255) null
	);
END";

            // SchemaVersion must exist before the version query below. The OBJECT_ID guard makes
            // this a no-op on later runs.
            await using (var command = new SqlCommand(sqlSchemaVersion, connection))
            {
                await command.ExecuteNonQueryAsync();
            }

            // Holds the versions already recorded; a script whose number is in it is skipped. It
            // is also updated after each commit, so a second resource with the same number in this
            // run is skipped too.
            var appliedVersions = new HashSet<int>();
            await using (var command = new SqlCommand("SELECT Version FROM [dbo].[SchemaVersion]", connection))
            await using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    appliedVersions.Add(reader.GetInt32(0));
                }
            }

            // Map internal resources
            var assembly = Assembly.GetExecutingAssembly();
            // Takes every embedded resource ending in .sql whose name contains Scripts anywhere,
            // sorted by full name as a string. The order is textual, so a resource ending 10_x.sql
            // comes before 2_x.sql; zero-padded prefixes such as 01, 02, 10 keep numeric order.
            var resources = assembly.GetManifestResourceNames()
                                    .Where(str => str.EndsWith(".sql") && str.Contains("Scripts"))
                                    .OrderBy(str => str)
                                    .ToList();

            _logger.LogInformation("Discovered {count} SQL scripts in assembly. Resources: {resources}", 
                resources.Count, string.Join(", ", resources));

            foreach (var resource in resources)
            {
                // Resource names use dots as separators, so the second-to-last segment is the file
                // name without extension: Ns.Scripts.01_create_base.sql gives 01_create_base. A
                // file name with its own dot, such as 02_a.v2.sql, yields v2 instead.
                var parts = resource.Split('.');
                var fileNameWithExtension = parts.Reverse().Skip(1).First(); // e.g., 01_create_base
                
                // The text before the first underscore is the version, so 01_create_base gives 1.
                // A resource whose prefix does not parse as an int is skipped without any log
                // entry.
                if (int.TryParse(fileNameWithExtension.Split('_')[0], out int scriptVersion))
                {
                    if (!appliedVersions.Contains(scriptVersion))
                    {
                        _logger.LogInformation("Applying script {ScriptName}...", fileNameWithExtension);
                        using (var stream = assembly.GetManifestResourceStream(resource))
                        using (var reader = new StreamReader(stream!))
                        {
                            var sqlContent = await reader.ReadToEndAsync();
                            // Splits on lines holding only GO (any case, surrounding whitespace
                            // allowed), because GO is a client-side batch separator rather than
                            // T-SQL. Text with CREATE TABLE, then a GO line, then CREATE VIEW
                            // becomes two batches.
                            var batches = Regex.Split(sqlContent, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                            // One transaction per script: all its batches and its SchemaVersion
                            // row commit together. A failed script therefore leaves no version row
                            // and is tried again on the next run.
                            await using var transaction = connection.BeginTransaction();
                            try
                            {
                                foreach (var batch in batches)
                                {
                                    // Splitting leaves empty or whitespace pieces, for example
                                    // after a trailing GO, and these are not sent.
                                    if (string.IsNullOrWhiteSpace(batch)) continue;
                                    
                                    // Each command must carry the transaction, since SqlClient
                                    // refuses to execute a command on a connection with an open
                                    // transaction unless the command is enlisted in it.
                                    await using (var command = new SqlCommand(batch, connection, transaction))
                                    {
                                        await command.ExecuteNonQueryAsync();
                                    }
                                }

                                // The row is written inside the same transaction as the script,
                                // holding the parsed number and the file name without extension.
                                var sqlInsertVersion = "INSERT INTO [dbo].[SchemaVersion] (Version, ScriptName) VALUES (@Version, @ScriptName)";
                                await using (var command = new SqlCommand(sqlInsertVersion, connection, transaction))
                                {
                                    command.Parameters.AddWithValue("@Version", scriptVersion);
                                    command.Parameters.AddWithValue("@ScriptName", fileNameWithExtension);
                                    await command.ExecuteNonQueryAsync();
                                }

                                await transaction.CommitAsync();
                                _logger.LogInformation("Successfully applied script {ScriptName}.", fileNameWithExtension);
                                // The set is updated only after the commit succeeds, so it mirrors
                                // what the table holds.
                                appliedVersions.Add(scriptVersion);
                            }
                            catch (System.Exception ex)
                            {
                                // Rolls back, then rethrows. The remaining scripts are not
                                // attempted, and the outer catch logs the error and rethrows it
                                // again.
                                await transaction.RollbackAsync();
                                _logger.LogError(ex, "Error applying script {ScriptName}: {Message}", fileNameWithExtension, ex.Message);
                                throw;
                            }
                        }
                    }
                }
            }
            
            // Runs after all scripts, on the target database connection, so tables created by the
            // scripts are in place. Its own errors are swallowed, so this method still returns
            // true if seeding fails.
            await SeedEncryptionKeyAsync(connection);
            return true;
        }
        catch (System.Exception ex)
        {
            // Any failure, including a missing connection string, an unmatched file pair or a
            // failed script, is logged as critical and rethrown to the caller of InitializeAsync.
            _logger.LogCritical(ex, "Error initializing Payments database: {Message}", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Chooses among outcomes on a master connection. If the name is in sys.databases it does
    /// nothing; if both files are on disk it attaches them; if neither is it creates new files.
    /// Exactly one file present throws.
    /// </summary>
    private async Task EnsureDatabaseExistsAsync(SqlConnection connection, string dbName, string dataFilePath, string logFilePath)
    {
        var escapedDbName = EscapeSqlLiteral(dbName);
        var sqlCheck = $"SELECT COUNT(*) FROM sys.databases WHERE name = N'{escapedDbName}'";

        await using (var checkCommand = new SqlCommand(sqlCheck, connection))
        {
            // A null scalar becomes 0, and any count above zero means the database already exists.
            var exists = Convert.ToInt32(await checkCommand.ExecuteScalarAsync() ?? 0) > 0;
            if (exists)
            {
                _logger.LogInformation("Database {dbName} already exists.", dbName);
                return;
            }
        }

        var dataFileExists = File.Exists(dataFilePath);
        var logFileExists = File.Exists(logFilePath);

        // With both files present, the pair is attached as it stands, keeping its data. The
        // SchemaVersion rows inside it then decide which scripts still run.
        if (dataFileExists && logFileExists)
        {
            _logger.LogInformation("Database {dbName} does not exist, attaching files {dataFilePath} and {logFilePath}.",
                dbName, dataFilePath, logFilePath);
            await ExecuteAttachDatabaseAsync(connection, dbName, dataFilePath, logFilePath);
            return;
        }

        // When exactly one of the two files exists, it throws InvalidOperationException naming
        // both expected paths. The caller logs this and rethrows it.
        if (dataFileExists != logFileExists)
        {
            throw new InvalidOperationException($"No se puede crear ni adjuntar la base {dbName}. Se esperaba encontrar ambos archivos: {dataFilePath} y {logFilePath}.");
        }

        _logger.LogInformation("Database {dbName} does not exist, creating files {dataFilePath} and {logFilePath}.",
            dbName, dataFilePath, logFilePath);
        await ExecuteCreateDatabaseAsync(connection, dbName, dataFilePath, logFilePath);
    }

    /// <summary>
    /// FOR ATTACH uses the existing files as they are; no sizes or logical names are supplied.
    /// </summary>
    private static async Task ExecuteAttachDatabaseAsync(SqlConnection connection, string dbName, string dataFilePath, string logFilePath)
    {
        var sqlAttach = $@"CREATE DATABASE [{EscapeSqlIdentifier(dbName)}]
ON
(FILENAME = N'{EscapeSqlLiteral(dataFilePath)}'),
(FILENAME = N'{EscapeSqlLiteral(logFilePath)}')
FOR ATTACH;";

        await using var command = new SqlCommand(sqlAttach, connection);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Creates both files at 8 MB (8192KB) and grows them in 64 MB steps (65536KB). The data file
    /// has no size cap, while the log is capped at 1024 GB.
    /// </summary>
    private static async Task ExecuteCreateDatabaseAsync(SqlConnection connection, string dbName, string dataFilePath, string logFilePath)
    {
        // The name is used twice: in brackets as the database identifier, where ] is doubled, and
        // inside the quoted logical file names, where ' is doubled.
        var escapedDbName = EscapeSqlIdentifier(dbName);
        var escapedLogical = EscapeSqlLiteral(dbName);
        var sqlCreate = $@"CREATE DATABASE [{escapedDbName}]
ON PRIMARY
( NAME = N'{escapedLogical}_Data', FILENAME = N'{EscapeSqlLiteral(dataFilePath)}' , SIZE = 8192KB , MAXSIZE = UNLIMITED, FILEGROWTH = 65536KB )
LOG ON
( NAME = N'{escapedLogical}_Log', FILENAME = N'{EscapeSqlLiteral(logFilePath)}' , SIZE = 8192KB , MAXSIZE = 1024GB , FILEGROWTH = 65536KB );";

        await using var command = new SqlCommand(sqlCreate, connection);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Doubles closing brackets for use inside [...], so a]b becomes a]]b. Opening brackets and
    /// quotes pass through unchanged.
    /// </summary>
    private static string EscapeSqlIdentifier(string value) => value.Replace("]", "]]");

    /// <summary>
    /// Doubles single quotes for use inside '...', so O'Neil becomes O''Neil.
    /// </summary>
    private static string EscapeSqlLiteral(string value) => value.Replace("'", "''");

    /// <summary>
    /// Seeds a master key row when no active row exists in pay.EncryptionConfig. If that table is
    /// missing, or any step fails, the error is logged here and not rethrown.
    /// </summary>
    private async Task SeedEncryptionKeyAsync(SqlConnection connection)
    {
        try 
        {
            var sqlCheck = "SELECT COUNT(*) FROM pay.EncryptionConfig WHERE IsActive = 1";
            await using (var cmdCheck = new SqlCommand(sqlCheck, connection))
            {
                // COUNT(*) returns int, so the direct cast holds; a null scalar counts as zero.
                var exists = (int)(await cmdCheck.ExecuteScalarAsync() ?? 0);
                if (exists == 0)
                {
                    _logger.LogInformation("Seeding master encryption key...");
                    // KeySize 256 yields a 32-byte key, and the IV is generated at the 16-byte AES
                    // block size.
                    using var aes = System.Security.Cryptography.Aes.Create();
                    aes.KeySize = 256;
                    aes.GenerateKey();
                    aes.GenerateIV();
                    
                    // Only MasterKey and MasterIV are supplied, so other columns, including
                    // IsActive, take the table's defaults. The key bytes travel as parameters, not
                    // as SQL text.
                    var sqlInsert = "INSERT INTO pay.EncryptionConfig (MasterKey, MasterIV) VALUES (@Key, @IV)";
                    await using (var cmdInsert = new SqlCommand(sqlInsert, connection))
                    {
                        cmdInsert.Parameters.AddWithValue("@Key", aes.Key);
                        cmdInsert.Parameters.AddWithValue("@IV", aes.IV);
                        await cmdInsert.ExecuteNonQueryAsync();
                        _logger.LogInformation("Master encryption key seeded successfully.");
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            _logger.LogError(ex, "Error seeding encryption key: {Message}", ex.Message);
        }
    }
    /// <summary>
    /// Returns true only when every step succeeds, including all three table and index batches.
    /// Unlike the payments path, errors are logged and turned into false rather than thrown.
    /// </summary>
    public async Task<bool> EnsureAuthDatabaseAsync()
    {
        var bolRes = false;
        try
        {
            // Uses the same null-only fallback rule as PaymentsDbName.
            string dbName = _configuration["AuthDbName"] ?? "BDAuth_Pdv";
            var dbIdentifier = EscapeSqlIdentifier(dbName);
            var dbLiteral = EscapeSqlLiteral(dbName);
            // Runs on master. SELECT 1 sits inside the IF, so a row comes back only when this call
            // has just created the database; for an existing one ExecuteScalarAsync yields null.
            // File paths here use a fixed folder rather than DbPath, and the log starts at 1 MB.
            var strSQLQuery = $@"
IF NOT EXISTS (SELECT * FROM sys.databases WHERE name = '{dbLiteral}')
BEGIN
CREATE DATABASE [{dbIdentifier}]
 ON  PRIMARY
( NAME = N'{dbLiteral}_Data', FILENAME = N'C:\JalsanixBD\Svc\{dbLiteral}_Data.mdf' , SIZE = 8192KB , MAXSIZE = UNLIMITED, FILEGROWTH = 65536KB )
 LOG ON
( NAME = N'{dbLiteral}_Log', FILENAME = N'C:\JalsanixBD\Svc\{dbLiteral}_Log.ldf' , SIZE = 1024KB , MAXSIZE = 2048GB , FILEGROWTH = 65536KB );
 SELECT 1;
END;
";

            // Sets options on a freshly created database; it runs only in the branch where the
            // create query returned 1. Full-text is enabled only when the instance reports it
            // installed, and the remaining lines are ALTER DATABASE SET options, including SIMPLE
            // recovery.
            var strSQLQuery2 = $@"
 IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))
 begin
 EXEC [{dbIdentifier}].[dbo].[sp_fulltext_database] @action = 'enable'
 end;
 ALTER DATABASE [{dbIdentifier}] SET ANSI_NULL_DEFAULT OFF;
 ALTER DATABASE [{dbIdentifier}] SET ANSI_NULLS OFF;
 ALTER DATABASE [{dbIdentifier}] SET ANSI_PADDING OFF;
 ALTER DATABASE [{dbIdentifier}] SET ANSI_WARNINGS OFF;
 ALTER DATABASE [{dbIdentifier}] SET ARITHABORT OFF;
 ALTER DATABASE [{dbIdentifier}] SET AUTO_CLOSE OFF;
 ALTER DATABASE [{dbIdentifier}] SET AUTO_SHRINK OFF;
 ALTER DATABASE [{dbIdentifier}] SET AUTO_UPDATE_STATISTICS ON;
 ALTER DATABASE [{dbIdentifier}] SET CURSOR_CLOSE_ON_COMMIT OFF;
 ALTER DATABASE [{dbIdentifier}] SET CURSOR_DEFAULT  GLOBAL;
 ALTER DATABASE [{dbIdentifier}] SET CONCAT_NULL_YIELDS_NULL OFF;
 ALTER DATABASE [{dbIdentifier}] SET NUMERIC_ROUNDABORT OFF;
 ALTER DATABASE [{dbIdentifier}] SET QUOTED_IDENTIFIER OFF;
 ALTER DATABASE [{dbIdentifier}] SET RECURSIVE_TRIGGERS OFF;
 ALTER DATABASE [{dbIdentifier}] SET DISABLE_BROKER;
 ALTER DATABASE [{dbIdentifier}] SET AUTO_UPDATE_STATISTICS_ASYNC OFF;
 ALTER DATABASE [{dbIdentifier}] SET DATE_CORRELATION_OPTIMIZATION OFF;
 ALTER DATABASE [{dbIdentifier}] SET TRUSTWORTHY OFF;
 ALTER DATABASE [{dbIdentifier}] SET ALLOW_SNAPSHOT_ISOLATION OFF;
 ALTER DATABASE [{dbIdentifier}] SET PARAMETERIZATION SIMPLE;
 ALTER DATABASE [{dbIdentifier}] SET READ_COMMITTED_SNAPSHOT OFF;
 ALTER DATABASE [{dbIdentifier}] SET HONOR_BROKER_PRIORITY OFF;
 ALTER DATABASE [{dbIdentifier}] SET RECOVERY SIMPLE;
 ALTER DATABASE [{dbIdentifier}] SET MULTI_USER;
 ALTER DATABASE [{dbIdentifier}] SET PAGE_VERIFY CHECKSUM;
 ALTER DATABASE [{dbIdentifier}] SET DB_CHAINING OFF;
 ALTER DATABASE [{dbIdentifier}] SET READ_WRITE;
";
            // Uses the same lookup order as the payments path. A missing string throws into the
            // outer catch, which logs it and returns false.
            string? connectionString = _configuration["ConnectionStrings:Payments"] ?? _configuration["ConnectionStrings:MSSqlConnection"];
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new System.Exception("Connection string not found.");
            }

            // The builder is kept because it is later switched from master to the auth database.
            var builder = new SqlConnectionStringBuilder(connectionString);
            builder.InitialCatalog = "master";
            connectionString = builder.ConnectionString;
            
            await using (var connection = new SqlConnection(connectionString))
            {
                await using (var command = new SqlCommand(strSQLQuery, connection))
                {
                    await connection.OpenAsync();
                    var databaseExist = await command.ExecuteScalarAsync();
                    // Null or DBNull becomes 0, and only 1 means the database was created in this
                    // call. For example, an existing database returns no row, so the value is
                    // null, then 0, and the already-exists branch runs.
                    if ((databaseExist == null || databaseExist == DBNull.Value ? 0 : Convert.ToInt32(databaseExist)) == 1)
                    {
                        var strDBPath = $"{dbName}_Data.mdf";
                        _logger.LogInformation("Database {authDbName} don't exists, creating database C:\\JalsanixBD\\Svc\\{authDbNamePath}", dbName, strDBPath);
                        // A second master connection runs the options script while the first
                        // connection and its command are still open.
                        await using (var connection2 = new SqlConnection(connectionString))
                        {
                            await connection2.OpenAsync();
                            await using (var command2 = new SqlCommand(strSQLQuery2, connection2))
                            {
                                await command2.ExecuteNonQueryAsync();
                            }
                            await connection2.CloseAsync();
                        }
                    }
                    else
                    {
                        _logger.LogInformation("Database {authDbName} already exists.", dbName);
                    }
                    await connection.CloseAsync();
                }
            }

            // Errors from the table and index batches are caught here and logged, which leaves the
            // result false.
            try 
            {
                // Each CREATE TABLE is guarded by OBJECT_ID and each added column by COL_LENGTH,
                // so an older database gains only what it lacks. UsernameNormalized makes ' bob '
                // and 'BOB' both BOB, and the unique index rejects the second.
                // AuditLogPayload.LogId is both primary key and foreign key, allowing at most one
                // payload per audit row. Its ELSE branch upgrades an existing table and drops
                // BodyText. This SchemaVersion has no ScriptName column.
                string checkColumnQuery = @"
/* ========= 1) Users ========= */
IF OBJECT_ID('Users', 'U') IS NULL
BEGIN
    CREATE TABLE Users
    (
        UserId            INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_Users PRIMARY KEY,
        Username          NVARCHAR(50) NOT NULL,
        UsernameNormalized AS UPPER(LTRIM(RTRIM(Username))) PERSISTED,
        PasswordHash      NVARCHAR(255) NOT NULL, -- bcrypt/argon2 string
        Role              NVARCHAR(50) NOT NULL CONSTRAINT DF_Users_Role DEFAULT('User'),
        IsActive          BIT NOT NULL CONSTRAINT DF_Users_IsActive DEFAULT(1),
        FirstName         NVARCHAR(100) NULL,
        LastName          NVARCHAR(100) NULL,
        Email             NVARCHAR(150) NULL,
        PhoneNumber       NVARCHAR(30) NULL,
        Notes             NVARCHAR(500) NULL,
        Observations      NVARCHAR(500) NULL,
        FailedLogins      INT NOT NULL CONSTRAINT DF_Users_FailedLogins DEFAULT(0),
        LockoutUntilUtc   DATETIME2(0) NULL,
        CreatedAtUtc      DATETIME2(0) NOT NULL CONSTRAINT DF_Users_CreatedAtUtc DEFAULT (SYSUTCDATETIME()),
        UpdatedAtUtc      DATETIME2(0) NULL
    );
    CREATE UNIQUE INDEX UX_Users_UsernameNormalized ON Users(UsernameNormalized);
END

IF COL_LENGTH('Users', 'FirstName') IS NULL ALTER TABLE Users ADD FirstName NVARCHAR(100) NULL;
IF COL_LENGTH('Users', 'LastName') IS NULL ALTER TABLE Users ADD LastName NVARCHAR(100) NULL;
IF COL_LENGTH('Users', 'Email') IS NULL ALTER TABLE Users ADD Email NVARCHAR(150) NULL;
IF COL_LENGTH('Users', 'PhoneNumber') IS NULL ALTER TABLE Users ADD PhoneNumber NVARCHAR(30) NULL;
IF COL_LENGTH('Users', 'Notes') IS NULL ALTER TABLE Users ADD Notes NVARCHAR(500) NULL;
IF COL_LENGTH('Users', 'Observations') IS NULL ALTER TABLE Users ADD Observations NVARCHAR(500) NULL;

/* ========= 2) Refresh Tokens ========= */
IF OBJECT_ID('RefreshTokens', 'U') IS NULL
BEGIN
    CREATE TABLE RefreshTokens
    (
        RefreshTokenId    UNIQUEIDENTIFIER NOT NULL CONSTRAINT PK_RefreshTokens PRIMARY KEY DEFAULT NEWID(),
        UserId            INT NOT NULL,
        TokenHash         VARBINARY(32) NOT NULL,  -- SHA-256 recomendado
        ExpiresAtUtc      DATETIME2(0) NOT NULL,
        RevokedAtUtc      DATETIME2(0) NULL,
        CreatedAtUtc      DATETIME2(0) NOT NULL CONSTRAINT DF_RT_CreatedAtUtc DEFAULT (SYSUTCDATETIME()),
        CreatedByIp       NVARCHAR(50) NULL,
        ReplacedById      UNIQUEIDENTIFIER NULL,
        CONSTRAINT FK_RT_Users FOREIGN KEY (UserId) REFERENCES Users(UserId)
    );
    CREATE INDEX IX_RT_User_Expires ON RefreshTokens(UserId, ExpiresAtUtc);
    CREATE INDEX IX_RT_TokenHash ON RefreshTokens(TokenHash);
    CREATE INDEX IX_RT_Active ON RefreshTokens(UserId, ExpiresAtUtc) WHERE RevokedAtUtc IS NULL;
END

/* ========= 3) Audit Log ========= */
IF OBJECT_ID('AuditLog', 'U') IS NULL
BEGIN
    CREATE TABLE AuditLog
    (
        LogId             BIGINT IDENTITY(1,1) NOT NULL CONSTRAINT PK_AuditLog PRIMARY KEY,
        UserId            INT NULL,
        Action            NVARCHAR(50) NOT NULL,
        Endpoint          NVARCHAR(255) NULL,
        Success           BIT NOT NULL CONSTRAINT DF_Audit_Success DEFAULT(1),
        StatusCode        INT NULL,
        CreatedAtUtc      DATETIME2(0) NOT NULL CONSTRAINT DF_Audit_CreatedAtUtc DEFAULT (SYSUTCDATETIME()),
        IpAddress         NVARCHAR(50) NULL,
        UserAgent         NVARCHAR(300) NULL
    );
END

IF COL_LENGTH('AuditLog', 'StatusCode') IS NULL ALTER TABLE AuditLog ADD StatusCode INT NULL;
IF COL_LENGTH('AuditLog', 'EndpointPath') IS NULL ALTER TABLE AuditLog ADD EndpointPath NVARCHAR(500) NULL;

/* ========= 4) Version ========= */
IF OBJECT_ID('SchemaVersion', 'U') IS NULL
BEGIN
	CREATE TABLE SchemaVersion (Id int identity(1,1) primary key, Version int not null, AppliedAtUtc datetime2(0) not null default sysutcdatetime());
END

/* ========= 5) Audit Log Payload ========= */
IF OBJECT_ID('AuditLogPayload', 'U') IS NULL
BEGIN
    CREATE TABLE AuditLogPayload
    (
        LogId        BIGINT NOT NULL CONSTRAINT PK_AuditLogPayload PRIMARY KEY,
        ContentType  NVARCHAR(100) NULL,
        Body         VARBINARY(MAX) NULL,
        IsCompressed BIT NOT NULL CONSTRAINT DF_AuditPayload_IsCompressed DEFAULT(0),
        BodyHash     VARBINARY(32) NULL,
        BodyBytes    INT NULL,
        Truncated    BIT NOT NULL CONSTRAINT DF_AuditPayload_Truncated DEFAULT(0),
        CreatedAtUtc DATETIME2(0) NOT NULL CONSTRAINT DF_AuditPayload_Created DEFAULT (SYSUTCDATETIME()),
        QueryString  NVARCHAR(2000) NULL,
        Headers      NVARCHAR(MAX) NULL,
        RouteValues  NVARCHAR(2000) NULL,
        CONSTRAINT FK_AuditPayload_Log FOREIGN KEY (LogId) REFERENCES AuditLog(LogId)
    );
END
ELSE
BEGIN
    IF COL_LENGTH('AuditLogPayload', 'RouteValues') IS NULL ALTER TABLE AuditLogPayload ADD RouteValues NVARCHAR(2000) NULL;
    IF COL_LENGTH('AuditLogPayload', 'Body') IS NULL ALTER TABLE AuditLogPayload ADD Body VARBINARY(MAX) NULL;
    IF COL_LENGTH('AuditLogPayload', 'IsCompressed') IS NULL ALTER TABLE AuditLogPayload ADD IsCompressed BIT NOT NULL CONSTRAINT DF_AuditPayload_IsCompressed DEFAULT(0);
    IF COL_LENGTH('AuditLogPayload', 'BodyText') IS NOT NULL ALTER TABLE AuditLogPayload DROP COLUMN BodyText;
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_AuditLogPayload_CreatedAtUtc' AND object_id = OBJECT_ID('AuditLogPayload'))
     CREATE INDEX IX_AuditLogPayload_CreatedAtUtc ON AuditLogPayload(CreatedAtUtc);

IF COL_LENGTH('AuditLogPayload', 'QueryString') IS NULL ALTER TABLE AuditLogPayload ADD QueryString NVARCHAR(2000) NULL;
IF COL_LENGTH('AuditLogPayload', 'Headers') IS NULL ALTER TABLE AuditLogPayload ADD Headers NVARCHAR(MAX) NULL;";

                // Reads AuthDbName again with the same fallback and points the builder, still set
                // to master, at the auth database, so the unqualified table names are created
                // there.
                builder.InitialCatalog = _configuration["AuthDbName"] ?? "BDAuth_Pdv";
                connectionString = builder.ConnectionString;
                await using (var connection = new SqlConnection(connectionString))
                {
                    await using (var command = new SqlCommand(checkColumnQuery, connection))
                    {
                        // The connection is opened only after the command is built; it needs to be
                        // open just at execution.
                        await connection.OpenAsync();
                        await command.ExecuteNonQueryAsync();
                        
                        // The second batch reuses the same command. It adds three covering indexes
                        // on AuditLog, each guarded by a sys.indexes lookup on its name, and runs
                        // after the table batch so AuditLog exists.
                        checkColumnQuery = @"IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_AuditLog_UserId_CreatedAtUtc' AND object_id = OBJECT_ID('AuditLog'))
    CREATE INDEX IX_AuditLog_UserId_CreatedAtUtc ON AuditLog (UserId, CreatedAtUtc DESC) INCLUDE (IpAddress, Success, StatusCode, Endpoint, Action, LogId);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_AuditLog_CreatedAtUtc_DESC' AND object_id = OBJECT_ID('AuditLog'))
    CREATE NONCLUSTERED INDEX IX_AuditLog_CreatedAtUtc_DESC ON AuditLog (CreatedAtUtc DESC, LogId) INCLUDE (UserId, [Action], Endpoint, Success, StatusCode, IpAddress, UserAgent);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_AuditLog_Endpoint_CreatedAtUtc' AND object_id = OBJECT_ID('AuditLog'))
    CREATE NONCLUSTERED INDEX IX_AuditLog_Endpoint_CreatedAtUtc ON AuditLog (Endpoint, CreatedAtUtc DESC, LogId) INCLUDE (UserId, [Action], Success, StatusCode, IpAddress, UserAgent);";
                        command.CommandText = checkColumnQuery;
                        await command.ExecuteNonQueryAsync();

                        // The third batch adds AttemptedUsername when it is missing, then indexes
                        // it together with CreatedAtUtc.
                        checkColumnQuery = @"IF COL_LENGTH('AuditLog', 'AttemptedUsername') IS NULL ALTER TABLE AuditLog ADD AttemptedUsername NVARCHAR(100) NULL;
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_AuditLog_AttemptedUsername_CreatedAtUtc' AND object_id = OBJECT_ID('AuditLog'))
    CREATE INDEX IX_AuditLog_AttemptedUsername_CreatedAtUtc ON AuditLog (AttemptedUsername, CreatedAtUtc);";
                        command.CommandText = checkColumnQuery;
                        await command.ExecuteNonQueryAsync();

                        
                        // Reached only after all three batches ran without error.
                        bolRes = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The failure is logged and not rethrown, so the method returns false.
                _logger.LogCritical(ex, "Error modding table - {ex}", ex.Message);
            }
        }
        catch (System.Exception ex)
        {
            // A fresh GUID tags this log entry. The ip and path fields are fixed values, not
            // request data.
            var code = System.Guid.NewGuid().ToString();
            _logger.LogCritical(ex, "EnsureAuthDatabaseAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, code, "127.0.0.1", "");
            bolRes = false;
        }
        return bolRes;
    }
}
