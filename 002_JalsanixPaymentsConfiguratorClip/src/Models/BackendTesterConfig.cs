namespace Jalsanix.Payments.Configurator.Clip.Models;

/// <summary>
/// Configuration model for the backend tester, saved as backend_tester_config.json. Same members as
/// the Evo copy (003 Models/BackendTesterConfig.cs) plus the WebApi pair and RetryAfterSeconds that
/// FrmBackendTester also writes.
/// </summary>
public class BackendTesterConfig
{
    /// <summary>
    /// Base URL of the backend service to test.
    /// </summary>
    public string BaseUrl { get; set; } = "http://localhost:5070";

    /// <summary>
    /// Same value as BaseUrl, under the name the terminal config uses (ClipPaymentConfig.WebApiUrl).
    /// </summary>
    public string WebApiUrl { get; set; } = "http://localhost:5070";

    /// <summary>
    /// Authentication method index (0 for ApiKey, 1 for User/Password).
    /// </summary>
    public int AuthMethodIndex { get; set; } = 0;

    /// <summary>
    /// Api key in ApiKey mode or username in User/Password mode.
    /// </summary>
    public string UserOrKey { get; set; } = string.Empty;

    /// <summary>
    /// Same value as UserOrKey, under the name the terminal config uses (ClipPaymentConfig.WebApiApiKey).
    /// </summary>
    public string WebApiApiKey { get; set; } = string.Empty;

    /// <summary>
    /// Password for User/Password authentication.
    /// </summary>
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// Point of sale identifier.
    /// </summary>
    public string Pos { get; set; } = "01";

    /// <summary>
    /// Cashier identifier.
    /// </summary>
    public string Cashier { get; set; } = "1";

    /// <summary>
    /// Account identifier.
    /// </summary>
    public string Account { get; set; } = "1";

    /// <summary>
    /// Whether to use the mock provider for testing without real payment processing.
    /// </summary>
    public bool IsMock { get; set; } = true;

    /// <summary>
    /// Polling interval in seconds for checking transaction status.
    /// </summary>
    public int PollingIntervalSeconds { get; set; } = 2;

    /// <summary>
    /// Same value as PollingIntervalSeconds, under the name the terminal config uses.
    /// </summary>
    public int RetryAfterSeconds { get; set; } = 2;
}
