/*
 * Records one attempt tied to its PaymentTransaction through PaymentId and numbered by AttemptNo.
 * Status, CompletedAtUtc and LastError match the finalStatus, completedAt and error arguments of
 * UpdatePaymentAttemptResultAsync.
 */
namespace Jalsanix.Payments.Abstractions.Models;

public class PaymentAttempt
{
    public Guid AttemptId { get; set; }
    public Guid PaymentId { get; set; }
    public int AttemptNo { get; set; }
    public int Status { get; set; }

    public DateTime StartedAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public int? ElapsedMs { get; set; }

    public string? TransportHost { get; set; }
    public int? TransportPort { get; set; }
    public string? SocketIp { get; set; }
    public int? SocketPort { get; set; }

    public byte[]? RequestSha256 { get; set; }
    public byte[]? ResponseSha256 { get; set; }

    public string? LastError { get; set; }
}
