using System.Threading.Channels;

namespace Jalsanix.Payments.Service.Audit
{
    /// <summary>
    /// Fire-and-forget single-host queue for <see cref="AuditEvent"/> objects.
    ///
    /// Decouples request-path latency from DB write latency.
    /// </summary>
    public interface IAuditQueue
    {
        /// <summary>
        /// Encola un evento. Retorna false si la cola está llena (el evento
        /// se descarta — preferimos perder observabilidad que bloquear el
        /// request path). Fire-and-forget; no throwea en caso de cola llena.
        /// </summary>
        bool TryEnqueue(AuditEvent auditEvent);

        /// <summary>
        /// Reader para el listener. Único consumer por diseño.
        /// </summary>
        ChannelReader<AuditEvent> Reader { get; }
    }
}
