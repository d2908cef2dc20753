namespace Jalsanix.Payments.Configurator.Evo.Services;

/// <summary>
/// Settings of this workstation, kept in a local file (EvoCfg.dat) rather than in the database:
/// the terminal and cashier to use, the environment (0 production, 1 testing), the SQL Server
/// instance and the stunnel ports shown for testing.
/// </summary>
public class LocalConfig
{
    public string Pos { get; set; } = "01";
    public string Employee { get; set; } = "1071";
    public int TestEnv { get; set; }
    public string ServerSql { get; set; } = string.Empty;
    public int InitPort { get; set; } = 30171;
    public int VtasPort { get; set; } = 30173;
}
