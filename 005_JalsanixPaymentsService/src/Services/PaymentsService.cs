/*
 * Declares an empty generic implementation of the payments service interface; it adds no members
 * of its own.
 */
namespace Jalsanix.Payments.Service.Services;

public class PaymentsService<TRequest, TResponse> : Interfaces.IPaymentsService<TRequest, TResponse>
{
}
