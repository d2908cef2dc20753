namespace Jalsanix.Payments.Configurator.Evo.Models;

/// <summary>
/// Configuration model for the backend tester.
/// </summary>
public class BackendTesterConfig
{
    /// <summary>
    /// Base URL of the backend service to test.
    /// </summary>
    public string BaseUrl { get; set; } = "http://localhost:5070";

    /// <summary>
    /// Authentication method index (0 for ClientKey/Public, 1 for Credentials/Private).
    /// </summary>
    public int AuthMethodIndex { get; set; } = 0;

    /// <summary>
    /// Client key for public authentication or username for private authentication.
    /// </summary>
    public string UserOrKey { get; set; } = string.Empty;

    /// <summary>
    /// Password for private authentication.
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
}
