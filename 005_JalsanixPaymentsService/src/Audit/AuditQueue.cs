using System.Threading.Channels;

namespace Jalsanix.Payments.Service.Audit;

/// <summary>
/// Bounded in-process queue between the request pipeline and the audit writer. With
/// DropOldest a full queue discards its oldest entry and the write still succeeds.
/// </summary>
public sealed class AuditQueue : IAuditQueue
{
    private readonly Channel<AuditEvent> _channel;

    public AuditQueue(int capacity, BoundedChannelFullMode fullMode)
    {
        _channel = Channel.CreateBounded<AuditEvent>(new BoundedChannelOptions(capacity)
        {
            FullMode = fullMode,
            SingleReader = true,
            SingleWriter = false
        });
    }

    public bool TryEnqueue(AuditEvent auditEvent) => _channel.Writer.TryWrite(auditEvent);

    public ChannelReader<AuditEvent> Reader => _channel.Reader;
}
