/*
 * Checks for an application update asynchronously and returns a string; force and startup both
 * default to false.
 */
namespace Jalsanix.Payments.Service.Interfaces;

public interface IUpdateApp
{
    Task<string> CheckUpdate(bool force = false, bool startup = false);
}
