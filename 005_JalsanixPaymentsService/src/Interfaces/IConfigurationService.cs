/*
 * Contract that reads ConfigurationData from request context: guid, ip, method, path, user, userid
 * and role.
 */
using Jalsanix.Payments.Service.Models;

namespace Jalsanix.Payments.Service.Interfaces;

public interface IConfigurationService
{
    ConfigurationData ReadConfigurationData(
        string guid, string ip, string method,
        string path, string user, int userid, string role);
}
