using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Configurator.Clip.Services;

/// <summary>
/// Application layer of the Clip configurator over the Clip data operations (IClipPaymentsOperations).
/// A host without the Clip data layer (the Evo configurator under net48) registers none, and then
/// there is no remote config to read.
/// </summary>
public class ClipConfiguratorAppService
{
    private readonly IClipPaymentsOperations? _db;

    public ClipConfiguratorAppService(IClipPaymentsOperations? db = null)
    {
        _db = db;
    }

    public async Task<ClipPaymentConfig?> GetRemoteConfigAsync(string pos)
    {
        if (_db == null) return null;
        return await _db.GetClipConfigAsync(pos);
    }
}
