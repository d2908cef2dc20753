/* ========= Configuración Evo por POS; el POS '00' es la plantilla de los POS nuevos ========= */
CREATE TABLE evo.EvoConfig
(
    Pos             NVARCHAR(10) NOT NULL CONSTRAINT PK_EvoConfig PRIMARY KEY,
    Debug           INT NOT NULL CONSTRAINT DF_EvoConfig_Debug DEFAULT (0),
    IP              NVARCHAR(100) NULL,
    Puerto          NVARCHAR(10) NULL,
    Timeout         NVARCHAR(10) NULL,
    Llave           NVARCHAR(500) NULL,      -- cifrada
    NegocioPesos    NVARCHAR(50) NULL,
    NegocioDolares  NVARCHAR(50) NULL,
    TerminalPesos   NVARCHAR(50) NULL,
    TerminalDolares NVARCHAR(50) NULL,
    SocketIP        NVARCHAR(100) NULL,
    SocketPort      NVARCHAR(10) NULL,
    HTTP_Address    NVARCHAR(200) NULL,
    HTTP_Port       NVARCHAR(10) NULL,
    TerminalCOM     NVARCHAR(20) NULL,
    Cashback        NVARCHAR(10) NULL,
    Puerto_Update   NVARCHAR(10) NULL,
    IP_2            NVARCHAR(100) NULL,
    Puerto_2        NVARCHAR(10) NULL,
    Usuario         NVARCHAR(500) NULL,      -- cifrado
    Contrasena      NVARCHAR(500) NULL,      -- cifrada
    TunnelTimeout   INT NOT NULL CONSTRAINT DF_EvoConfig_TunnelTimeout DEFAULT (65000),
    CvmLimit        DECIMAL(18,2) NOT NULL CONSTRAINT DF_EvoConfig_CvmLimit DEFAULT (250.00),
    CtlsLabel       NVARCHAR(50) NOT NULL CONSTRAINT DF_EvoConfig_CtlsLabel DEFAULT ('@ctls'),
    FirmaChip       NVARCHAR(100) NOT NULL CONSTRAINT DF_EvoConfig_FirmaChip DEFAULT ('    AUTORIZADO CON FIRMA ELECTRONICA    '),
    FirmaCtls       NVARCHAR(100) NOT NULL CONSTRAINT DF_EvoConfig_FirmaCtls DEFAULT ('             AUTORIZADO SIN FIRMA             '),
    FirmaNormal     NVARCHAR(100) NOT NULL CONSTRAINT DF_EvoConfig_FirmaNormal DEFAULT ('FIRMA:______________________________'),
    UpdatedAtUtc    DATETIME2(0) NOT NULL CONSTRAINT DF_EvoConfig_UpdatedAtUtc DEFAULT (SYSUTCDATETIME())
);
GO
IF NOT EXISTS (SELECT 1 FROM evo.EvoConfig WHERE Pos = '00')
    INSERT INTO evo.EvoConfig (Pos, IP, Puerto, Timeout, SocketIP, SocketPort) VALUES ('00', '', '', '', '127.0.0.1', '11000');
GO

/* ========= Bitácora de transacciones Evo (campos trn_* de la respuesta) ========= */
CREATE TABLE evo.EvoTransaction
(
    LogId                   INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_EvoTransaction PRIMARY KEY,
    CreatedAt               DATETIME2(3) NOT NULL CONSTRAINT DF_EvoTransaction_CreatedAt DEFAULT (GETDATE()),
    PaymentId               UNIQUEIDENTIFIER NULL,
    Pos                     NVARCHAR(10) NOT NULL,
    Cashier                 NVARCHAR(50) NULL,
    Account                 NVARCHAR(100) NULL,
    TrackingNumber          BIGINT NOT NULL CONSTRAINT DF_EvoTransaction_TrackingNumber DEFAULT (0),
    AccountPtr              BIGINT NULL,
    Folio                   NVARCHAR(50) NULL,
    IsMock                  BIT NOT NULL CONSTRAINT DF_EvoTransaction_IsMock DEFAULT (0),
    IdempotencyKey          NVARCHAR(100) NULL,
    TransactionSource       INT NULL,
    SaleDate                DATETIME2(0) NULL,
    trn_internal_respcode   INT NOT NULL CONSTRAINT DF_EvoTransaction_respcode DEFAULT (0),
    trn_id                  BIGINT NOT NULL CONSTRAINT DF_EvoTransaction_trn_id DEFAULT (0),
    trn_msg_host            NVARCHAR(500) NULL,
    trn_reauths             NVARCHAR(100) NULL,
    trn_internal_mer_id     NVARCHAR(50) NULL,
    trn_internal_ter_id     NVARCHAR(50) NULL,
    trn_key                 NVARCHAR(100) NULL,
    trn_external_mer_id     NVARCHAR(50) NULL,
    trn_external_ter_id     NVARCHAR(50) NULL,
    trn_pro_id              NVARCHAR(50) NULL,
    trn_auth_code           NVARCHAR(50) NULL,
    trn_aco_id              NVARCHAR(50) NULL,
    trn_pro_name            NVARCHAR(100) NULL,
    trn_bat_number_external NVARCHAR(50) NULL,
    trn_cardholder_name     NVARCHAR(200) NULL,
    trn_host_date           NVARCHAR(20) NULL,
    trn_host_hour           NVARCHAR(20) NULL,
    trn_fechaTrans          NVARCHAR(30) NULL,
    mer_legend1             NVARCHAR(200) NULL,
    mer_legend2             NVARCHAR(200) NULL,
    mer_legend3             NVARCHAR(200) NULL,
    Reference1              NVARCHAR(100) NULL,
    Reference2              NVARCHAR(100) NULL,
    trn_string_respuesta    NVARCHAR(MAX) NULL,
    trn_trama               NVARCHAR(MAX) NULL,
    trn_referencia_1        NVARCHAR(100) NULL,
    trn_referencia_2        NVARCHAR(100) NULL,
    trn_referencia_3        NVARCHAR(100) NULL,
    trn_cur_id              NVARCHAR(10) NULL,
    trn_AID                 NVARCHAR(50) NULL,
    trn_assembly            NVARCHAR(50) NULL,
    trn_fii                 NVARCHAR(50) NULL,
    trn_token_B5            NVARCHAR(500) NULL,
    trn_token_B6            NVARCHAR(500) NULL,
    trn_token_ER            NVARCHAR(500) NULL,
    trn_token_ET            NVARCHAR(500) NULL,
    trn_label               NVARCHAR(100) NULL,
    trn_aprnam              NVARCHAR(100) NULL,
    trn_emv_cryptogram      NVARCHAR(100) NULL,
    trn_amount              DECIMAL(18,2) NOT NULL CONSTRAINT DF_EvoTransaction_amount DEFAULT (0),
    trn_tip_amount          DECIMAL(18,2) NOT NULL CONSTRAINT DF_EvoTransaction_tip DEFAULT (0),
    trn_cashback_amount     DECIMAL(18,2) NOT NULL CONSTRAINT DF_EvoTransaction_cashback DEFAULT (0),
    trn_qty_pay             INT NOT NULL CONSTRAINT DF_EvoTransaction_qty_pay DEFAULT (0),
    trn_type_id             BIGINT NOT NULL CONSTRAINT DF_EvoTransaction_type_id DEFAULT (0),
    trn_subtype_id          BIGINT NOT NULL CONSTRAINT DF_EvoTransaction_subtype_id DEFAULT (0),
    trn_input_mode          INT NOT NULL CONSTRAINT DF_EvoTransaction_input_mode DEFAULT (0),
    trn_pre_type            INT NOT NULL CONSTRAINT DF_EvoTransaction_pre_type DEFAULT (0),
    trn_cur_id1             INT NOT NULL CONSTRAINT DF_EvoTransaction_cur_id1 DEFAULT (0),
    trn_fe                  INT NOT NULL CONSTRAINT DF_EvoTransaction_fe DEFAULT (0),
    documento               NVARCHAR(50) NULL,
    documentoDesc           NVARCHAR(100) NULL,
    fii                     NVARCHAR(50) NULL,
    ctlsString              NVARCHAR(100) NULL,
    firma                   NVARCHAR(200) NULL,
    FecVta                  DATETIME2(0) NULL
);
CREATE INDEX IX_EvoTransaction_PaymentId ON evo.EvoTransaction (PaymentId) WHERE PaymentId IS NOT NULL;
CREATE INDEX IX_EvoTransaction_IdempotencyKey ON evo.EvoTransaction (IdempotencyKey) WHERE IdempotencyKey IS NOT NULL;
CREATE INDEX IX_EvoTransaction_Pos_CreatedAt ON evo.EvoTransaction (Pos, CreatedAt DESC) INCLUDE (trn_internal_respcode, trn_amount);
GO
