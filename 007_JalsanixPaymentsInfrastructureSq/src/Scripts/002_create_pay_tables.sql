/* ========= Proveedores (EVO, CLIP) ========= */
-- The Clip scripts (006) may have created it first in the same database.
IF OBJECT_ID(N'pay.Provider', N'U') IS NULL
BEGIN
    CREATE TABLE pay.Provider
    (
        ProviderId    INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_Provider PRIMARY KEY,
        Code          NVARCHAR(50) NOT NULL,
        Name          NVARCHAR(100) NOT NULL,
        IsActive      BIT NOT NULL CONSTRAINT DF_Provider_IsActive DEFAULT (1),
        CreatedAtUtc  DATETIME2(0) NOT NULL CONSTRAINT DF_Provider_CreatedAtUtc DEFAULT (SYSUTCDATETIME())
    );
    CREATE UNIQUE INDEX UX_Provider_Code ON pay.Provider (Code);
END
GO

/* ========= Terminales (un POS por cliente) ========= */
IF OBJECT_ID(N'pay.Terminal', N'U') IS NULL
BEGIN
    CREATE TABLE pay.Terminal
    (
        TerminalId    UNIQUEIDENTIFIER NOT NULL CONSTRAINT PK_Terminal PRIMARY KEY CONSTRAINT DF_Terminal_TerminalId DEFAULT (NEWID()),
        ClientId      NVARCHAR(50) NOT NULL,
        PosCode       NVARCHAR(10) NOT NULL,
        DisplayName   NVARCHAR(100) NULL,
        IsActive      BIT NOT NULL CONSTRAINT DF_Terminal_IsActive DEFAULT (1),
        CreatedAtUtc  DATETIME2(0) NOT NULL CONSTRAINT DF_Terminal_CreatedAtUtc DEFAULT (SYSUTCDATETIME())
    );
    CREATE UNIQUE INDEX UX_Terminal_PosCode_ClientId ON pay.Terminal (PosCode, ClientId);
END
GO

/* ========= Llave maestra de cifrado (DataEncryptionService) ========= */
CREATE TABLE pay.EncryptionConfig
(
    EncryptionConfigId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_EncryptionConfig PRIMARY KEY,
    MasterKey     VARBINARY(32) NOT NULL,
    MasterIv      VARBINARY(16) NOT NULL,
    IsActive      BIT NOT NULL CONSTRAINT DF_EncryptionConfig_IsActive DEFAULT (1),
    CreatedAtUtc  DATETIME2(3) NOT NULL CONSTRAINT DF_EncryptionConfig_CreatedAtUtc DEFAULT (SYSUTCDATETIME())
);
GO

/* ========= Transacciones de pago (PaymentTransaction); Status = PaymentStatus ========= */
CREATE TABLE pay.PaymentTransaction
(
    PaymentId       UNIQUEIDENTIFIER NOT NULL CONSTRAINT PK_PaymentTransaction PRIMARY KEY,
    ProviderId      INT NOT NULL CONSTRAINT FK_PaymentTransaction_Provider REFERENCES pay.Provider (ProviderId),
    TerminalId      UNIQUEIDENTIFIER NOT NULL CONSTRAINT FK_PaymentTransaction_Terminal REFERENCES pay.Terminal (TerminalId),
    Operation       INT NOT NULL,
    Status          INT NOT NULL CONSTRAINT DF_PaymentTransaction_Status DEFAULT (0),
    StatusReason    NVARCHAR(500) NULL,
    Amount          DECIMAL(18,2) NOT NULL,
    TipAmount       DECIMAL(18,2) NOT NULL CONSTRAINT DF_PaymentTransaction_TipAmount DEFAULT (0),
    CashbackAmount  DECIMAL(18,2) NOT NULL CONSTRAINT DF_PaymentTransaction_CashbackAmount DEFAULT (0),
    OrderId         NVARCHAR(100) NULL,
    AccountNo       NVARCHAR(100) NULL,
    Currency        NVARCHAR(3) NOT NULL CONSTRAINT DF_PaymentTransaction_Currency DEFAULT ('MXN'),
    Folio           NVARCHAR(50) NULL,
    AccountPtr      BIGINT NULL,
    CashierUserId   NVARCHAR(50) NULL,
    NoSeguimiento   NVARCHAR(50) NULL,
    ProviderTxnId   NVARCHAR(100) NULL,
    IdempotencyKey  NVARCHAR(100) NULL,
    RequestHash     NVARCHAR(128) NULL,
    Reference1      NVARCHAR(100) NULL,
    Reference2      NVARCHAR(100) NULL,
    CorrelationId   NVARCHAR(100) NULL,   -- código de autorización del proveedor
    CreatedAtUtc    DATETIME2(3) NOT NULL CONSTRAINT DF_PaymentTransaction_CreatedAtUtc DEFAULT (SYSUTCDATETIME()),
    UpdatedAtUtc    DATETIME2(3) NULL,
    SentAtUtc       DATETIME2(3) NULL,
    CompletedAtUtc  DATETIME2(3) NULL,
    ExpiresAtUtc    DATETIME2(3) NULL,
    Receipt         NVARCHAR(MAX) NULL,
    ApiRequestJson  NVARCHAR(MAX) NULL,
    ApiResponseJson NVARCHAR(MAX) NULL,
    ElapsedMs       INT NULL,
    IsMock          BIT NOT NULL CONSTRAINT DF_PaymentTransaction_IsMock DEFAULT (0),
    MockCommand     NVARCHAR(100) NULL,
    SaleDate        DATETIME2(0) NULL
);
-- Idempotencia por terminal y operación.
CREATE UNIQUE INDEX UX_PaymentTransaction_Idempotency ON pay.PaymentTransaction (TerminalId, Operation, IdempotencyKey) WHERE IdempotencyKey IS NOT NULL;
-- Pagos activos por terminal (Pending, WaitingForCard, WaitingForPin, Processing).
CREATE INDEX IX_PaymentTransaction_Terminal_Active ON pay.PaymentTransaction (TerminalId, CreatedAtUtc DESC) INCLUDE (Status) WHERE Status IN (0, 10, 20, 30);
CREATE INDEX IX_PaymentTransaction_ProviderTxnId ON pay.PaymentTransaction (ProviderTxnId);
CREATE INDEX IX_PaymentTransaction_NoSeguimiento ON pay.PaymentTransaction (NoSeguimiento);
GO

/* ========= Intentos de envío de un pago (PaymentAttempt) ========= */
CREATE TABLE pay.PaymentAttempt
(
    AttemptId       UNIQUEIDENTIFIER NOT NULL CONSTRAINT PK_PaymentAttempt PRIMARY KEY CONSTRAINT DF_PaymentAttempt_AttemptId DEFAULT (NEWID()),
    PaymentId       UNIQUEIDENTIFIER NOT NULL CONSTRAINT FK_PaymentAttempt_Payment REFERENCES pay.PaymentTransaction (PaymentId),
    AttemptNo       INT NOT NULL,
    Status          INT NOT NULL CONSTRAINT DF_PaymentAttempt_Status DEFAULT (0),
    StartedAtUtc    DATETIME2(3) NOT NULL,
    CompletedAtUtc  DATETIME2(3) NULL,
    ElapsedMs       INT NULL,
    TransportHost   NVARCHAR(100) NULL,
    TransportPort   INT NULL,
    SocketIp        NVARCHAR(50) NULL,
    SocketPort      INT NULL,
    RequestSha256   VARBINARY(32) NULL,
    ResponseSha256  VARBINARY(32) NULL,
    LastError       NVARCHAR(MAX) NULL
);
CREATE INDEX IX_PaymentAttempt_PaymentId ON pay.PaymentAttempt (PaymentId, AttemptNo);
GO
