-- Clip schema (ClipDbSchemaInitializer, version 1): clip.ClipConfig, clip.ClipTransaction,
-- clip.ClipPaymentAttempt, and the pay tables they share with the payments scripts (created
-- here only when the payments scripts have not created them yet).
IF SCHEMA_ID('pay') IS NULL EXEC('CREATE SCHEMA pay');
GO
IF SCHEMA_ID('clip') IS NULL EXEC('CREATE SCHEMA clip');
GO
IF OBJECT_ID(N'pay.Provider', N'U') IS NULL
BEGIN
    CREATE TABLE pay.Provider (
        ProviderId int IDENTITY(1,1) NOT NULL CONSTRAINT PK_Provider PRIMARY KEY,
        Code nvarchar(50) NOT NULL,
        Name nvarchar(100) NOT NULL,
        IsActive bit NOT NULL CONSTRAINT DF_Provider_IsActive DEFAULT 1,
        CreatedAtUtc datetime2(0) NOT NULL CONSTRAINT DF_Provider_CreatedAtUtc DEFAULT SYSUTCDATETIME()
    );
    CREATE UNIQUE INDEX UX_Provider_Code ON pay.Provider (Code);
END
GO
IF OBJECT_ID(N'pay.Terminal', N'U') IS NULL
BEGIN
    CREATE TABLE pay.Terminal (
        TerminalId uniqueidentifier NOT NULL CONSTRAINT PK_Terminal PRIMARY KEY CONSTRAINT DF_Terminal_TerminalId DEFAULT NEWID(),
        ClientId nvarchar(50) NOT NULL,
        PosCode nvarchar(10) NOT NULL,
        DisplayName nvarchar(100) NULL,
        IsActive bit NOT NULL CONSTRAINT DF_Terminal_IsActive DEFAULT 1,
        CreatedAtUtc datetime2(0) NOT NULL CONSTRAINT DF_Terminal_CreatedAtUtc DEFAULT SYSUTCDATETIME()
    );
    CREATE UNIQUE INDEX UX_Terminal_PosCode_ClientId ON pay.Terminal (PosCode, ClientId);
END
GO
CREATE TABLE clip.ClipConfig (
    PosCode nvarchar(2) NOT NULL CONSTRAINT PK_ClipConfig PRIMARY KEY,
    SerialNumberPos nvarchar(50) NOT NULL CONSTRAINT DF_ClipConfig_SerialNumberPos DEFAULT N'',
    WebApiUrl nvarchar(500) NOT NULL CONSTRAINT DF_ClipConfig_WebApiUrl DEFAULT N'',
    WebApiApiKey nvarchar(500) NOT NULL CONSTRAINT DF_ClipConfig_WebApiApiKey DEFAULT N'',
    ApiBaseUrl nvarchar(500) NOT NULL CONSTRAINT DF_ClipConfig_ApiBaseUrl DEFAULT N'https://api.payclip.io',
    ApiKey nvarchar(1000) NOT NULL CONSTRAINT DF_ClipConfig_ApiKey DEFAULT N'',
    ApiSecret nvarchar(1000) NOT NULL CONSTRAINT DF_ClipConfig_ApiSecret DEFAULT N'',
    PollingIntervalSeconds int NOT NULL CONSTRAINT DF_ClipConfig_PollingIntervalSeconds DEFAULT 3,
    PollingTimeoutSeconds int NOT NULL CONSTRAINT DF_ClipConfig_PollingTimeoutSeconds DEFAULT 120,
    ReaperTimeoutSeconds int NOT NULL CONSTRAINT DF_ClipConfig_ReaperTimeoutSeconds DEFAULT 180,
    RequestTimeoutSeconds int NOT NULL CONSTRAINT DF_ClipConfig_RequestTimeoutSeconds DEFAULT 30,
    RetryAfterSeconds int NOT NULL CONSTRAINT DF_ClipConfig_RetryAfterSeconds DEFAULT 3,
    WebhookUrl nvarchar(500) NULL,
    IsActive bit NOT NULL CONSTRAINT DF_ClipConfig_IsActive DEFAULT 1,
    CreatedAtUtc datetime2(3) NOT NULL CONSTRAINT DF_ClipConfig_CreatedAtUtc DEFAULT SYSUTCDATETIME(),
    UpdatedAtUtc datetime2(3) NULL
);
GO
CREATE TABLE clip.ClipTransaction (
    PaymentId uniqueidentifier NOT NULL CONSTRAINT PK_ClipTransaction PRIMARY KEY,
    ProviderId int NOT NULL CONSTRAINT FK_ClipTransaction_Provider REFERENCES pay.Provider (ProviderId),
    TerminalId uniqueidentifier NOT NULL CONSTRAINT FK_ClipTransaction_Terminal REFERENCES pay.Terminal (TerminalId),
    Operation int NOT NULL,
    Status int NOT NULL,
    StatusReason nvarchar(500) NULL,
    Amount decimal(18,2) NOT NULL,
    TipAmount decimal(18,2) NOT NULL CONSTRAINT DF_ClipTransaction_TipAmount DEFAULT 0,
    Currency nvarchar(3) NOT NULL CONSTRAINT DF_ClipTransaction_Currency DEFAULT N'MXN',
    PosCode nvarchar(10) NULL,
    OrderId nvarchar(100) NULL,
    Reference1 nvarchar(100) NULL,
    Reference2 nvarchar(100) NULL,
    SerialNumberPos nvarchar(50) NULL,
    MerchantId nvarchar(50) NULL,
    PinpadRequestId nvarchar(100) NULL,
    ProviderTxnId nvarchar(100) NULL,
    TransactionId nvarchar(100) NULL,
    AuthCode nvarchar(50) NULL,
    MockCommand nvarchar(50) NULL,
    IdempotencyKey nvarchar(100) NULL,
    RequestHash nvarchar(64) NULL,
    WebhookUrl nvarchar(500) NULL,
    ApiRequestJson nvarchar(max) NULL,
    ApiResponseJson nvarchar(max) NULL,
    CancelResponseJson nvarchar(max) NULL,
    Receipt nvarchar(max) NULL,
    CreatedAtUtc datetime2(3) NOT NULL CONSTRAINT DF_ClipTransaction_CreatedAtUtc DEFAULT SYSUTCDATETIME(),
    UpdatedAtUtc datetime2(3) NULL,
    SentAtUtc datetime2(3) NULL,
    CompletedAtUtc datetime2(3) NULL,
    ExpiresAtUtc datetime2(3) NULL,
    ElapsedMs int NULL,
    IsMock bit NOT NULL CONSTRAINT DF_ClipTransaction_IsMock DEFAULT 0,
    SaleDate date NULL
);
GO
CREATE INDEX IX_ClipTransaction_Terminal_Status ON clip.ClipTransaction (TerminalId, Status);
CREATE INDEX IX_ClipTransaction_IdempotencyKey ON clip.ClipTransaction (IdempotencyKey);
CREATE INDEX IX_ClipTransaction_PinpadRequestId ON clip.ClipTransaction (PinpadRequestId);
CREATE INDEX IX_ClipTransaction_ProviderTxnId ON clip.ClipTransaction (ProviderTxnId);
GO
CREATE TABLE clip.ClipPaymentAttempt (
    AttemptId uniqueidentifier NOT NULL CONSTRAINT PK_ClipPaymentAttempt PRIMARY KEY,
    PaymentId uniqueidentifier NOT NULL CONSTRAINT FK_ClipPaymentAttempt_ClipTransaction REFERENCES clip.ClipTransaction (PaymentId),
    AttemptNo int NOT NULL,
    Status int NOT NULL,
    StartedAtUtc datetime2(3) NOT NULL,
    CompletedAtUtc datetime2(3) NULL,
    LastError nvarchar(max) NULL,
    ElapsedMs int NULL
);
GO
CREATE INDEX IX_ClipPaymentAttempt_PaymentId ON clip.ClipPaymentAttempt (PaymentId);
GO
