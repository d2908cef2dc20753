/*
 * Carries the result of an asynchronous payment request: a payment id, a status that starts as
 * Pending, a poll URL, an expiry time, and success or error details.
 */
using System;
using System.Threading.Tasks;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Providers.Evo.Interfaces
{
    public class EvoPaymentAsyncResponse
    {
        public Guid PaymentId { get; set; }
        public string Status { get; set; } = "Pending";
        public string PollUrl { get; set; } = "";
        public DateTime ExpiresAt { get; set; }
        public string? ErrorMessage { get; set; }
        public bool IsSuccess { get; set; } = true;
        public bool AlreadyCompleted { get; set; }
    }
}
