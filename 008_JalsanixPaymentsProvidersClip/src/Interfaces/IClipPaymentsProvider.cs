/*
 * Declares the asynchronous operations of a Clip payments provider: starting a payment under an
 * idempotency key, processing it by id, looking it up by id or key, cancelling it by pinpad
 * request id, and reading a device's status by serial number.
 */
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Providers.Clip.Interfaces;

public interface IClipPaymentsProvider
{
    Task<ClipCreatePaymentResponse> InitiatePaymentAsync(ClipCreatePaymentRequest request, string idempotencyKey);
    Task ProcessPaymentAsync(Guid paymentId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The nullable result types let lookups return null instead of a response.
    /// </summary>
    Task<ClipPaymentStatusResponse?> GetPaymentAsync(Guid paymentId);
    Task<ClipPaymentStatusResponse?> GetPaymentByIdempotencyKeyAsync(string idempotencyKey);
    Task<ClipCancelPaymentResponse?> CancelPaymentAsync(string pinpadRequestId);
    Task<ClipDeviceStatusResponse?> GetDeviceStatusAsync(string serialNumberPos);
}
