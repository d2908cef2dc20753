/*
 * Installs, starts, stops and removes services by name; each call takes a closes flag that
 * defaults to true.
 */
namespace Jalsanix.Payments.Service.Interfaces;

public interface IServiceManager
{
    void Install(string name, string binpath, bool closes = true);
    void Start(string name, bool closes = true);
    void Stop(string name,   bool closes = true);
    void Remove(string name, bool closes = true);
}
