using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Configurator.Evo.Services;

/// <summary>
/// Application layer of the Evo configurator: the local config file of this workstation, and the
/// terminal configs, folios and transaction logs of BDPayments_Pdv through IDbPaymentsOperations.
/// </summary>
public class ConfiguratorEvoAppService
{
    private readonly IDbPaymentsOperations _db;
    private readonly IConfiguration _configuration;

    public ConfiguratorEvoAppService(IDbPaymentsOperations db, IConfiguration configuration)
    {
        _db = db;
        _configuration = configuration;
    }

    /// <summary>
    /// Path of the local config file; LocalConfigPath overrides the fixed Windows location.
    /// </summary>
    private string LocalConfigPath => _configuration["LocalConfigPath"] ?? @"C:\JalsanixDocs\Pdv\EvoCfg.dat";

    /// <summary>
    /// A missing or unreadable file gives the defaults, so a first run starts on terminal 01.
    /// </summary>
    public LocalConfig LoadLocalConfig()
    {
        try
        {
            if (File.Exists(LocalConfigPath))
            {
                return JsonConvert.DeserializeObject<LocalConfig>(File.ReadAllText(LocalConfigPath)) ?? new LocalConfig();
            }
        }
        catch { }
        return new LocalConfig();
    }

    public void SaveLocalConfig(LocalConfig config)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LocalConfigPath))!);
        File.WriteAllText(LocalConfigPath, JsonConvert.SerializeObject(config, Formatting.Indented));
    }

    public Task<List<string>> GetPosListAsync() => _db.GetConfiguredPosListAsync();

    public Task<EvoPaymentConfig?> GetRemoteConfigAsync(string pos) => _db.GetEvoConfigAsync(pos);

    /// <summary>
    /// The config is saved under its own POS.
    /// </summary>
    public Task<bool> SaveRemoteConfigAsync(EvoPaymentConfig config) => _db.SaveEvoConfigAsync(config.POS, config);

    public Task UpdateFolioAsync(int ctaPtr, int folio) => _db.UpdateFolioAsync(ctaPtr, folio);

    public Task<List<TransactionLogSummary>> GetTransactionLogsAsync(string? pos, DateTime? from, DateTime? to, string search, int top)
        => _db.GetTransactionLogsAsync(pos, from, to, search, top);

    public Task<TransactionLogDetail?> GetTransactionLogDetailAsync(int logId) => _db.GetTransactionLogDetailAsync(logId);
}
