using System;

namespace Jalsanix.Payments.Abstractions.Interfaces;

public interface IContextService
{
    /// <summary>
    /// Intenta establecer el contexto desde las cabeceras de la petición HTTP actual.
    /// </summary>
    void SetContext();

    /// <summary>
    /// Establece manualmente el contexto para ejecuciones fuera del ciclo de vida de HTTP (ej. Background Services).
    /// </summary>
    void SetManualContext(string msSqlConn, string paymentsDbName, string authDbName, string ip = "127.0.0.1", string path = "/background", string guid = null!);

    /// <summary>
    /// Id of the current request, used to correlate logs.
    /// </summary>
    string Guid { get; set; }
    string? Path { get; set; }
    string? Ip { get; set; }
    string? Method { get; set; }
    string? User { get; set; }
    string? Role { get; set; }
    int Userid { get; set; }
    string? MsSqlConn { get; set; }
    string PaymentsDbName { get; set; }
    string AuthDbName { get; set; }
}
