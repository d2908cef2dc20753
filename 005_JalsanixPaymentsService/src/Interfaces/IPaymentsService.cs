namespace Jalsanix.Payments.Service.Interfaces;

/// <summary>
/// Generic payments service registered as an open generic (request and response types).
/// </summary>
public interface IPaymentsService<TRequest, TResponse>
{
}
