/*
 * Holds connection and terminal settings for the EVO integration. Nearly all of them are kept as
 * strings, so numeric values such as ports and Timeout must be parsed wherever they are read. Only
 * Debug, TunnelTimeout and CvmLimit are numeric types.
 */
namespace Jalsanix.Payments.Abstractions.Models;

public class EvoPaymentConfig
{
    /// <summary>
    /// An int rather than a bool, and zero unless it is configured.
    /// </summary>
    public int Debug { get; set; }
    public string POS { get; set; } = string.Empty;
    public string IP { get; set; } = string.Empty;
    public string Puerto { get; set; } = string.Empty;
    public string Timeout { get; set; } = string.Empty;
    public string Llave { get; set; } = string.Empty;
    public string NegocioPesos { get; set; } = string.Empty;
    public string NegocioDolares { get; set; } = string.Empty;
    public string TerminalPesos { get; set; } = string.Empty;
    public string TerminalDolares { get; set; } = string.Empty;
    public string SocketIP { get; set; } = string.Empty;
    public string SocketPort { get; set; } = string.Empty;
    public string HTTP_Address { get; set; } = string.Empty;
    public string HTTP_Port { get; set; } = string.Empty;
    public string TerminalCOM { get; set; } = string.Empty;
    public string Cashback { get; set; } = string.Empty;
    public string Puerto_Update { get; set; } = string.Empty;
    public string IP_2 { get; set; } = string.Empty;
    public string Puerto_2 { get; set; } = string.Empty;
    public string Usuario { get; set; } = string.Empty;
    public string Contraseña { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to 65,000 and, unlike Timeout, is an int, so it needs no parsing.
    /// </summary>
    public int TunnelTimeout { get; set; } = 65_000;

    // Tope EMV de validación de firma (default 250 MXN).
    public decimal CvmLimit { get; set; } = 250.00m;

    // Etiqueta de la impresión BCL para txns CTLS (contactless).
    public string CtlsLabel { get; set; } = "@ctls";

    // Strings de la impresión BCL.
    public string FirmaChip { get; set; } = "    AUTORIZADO CON FIRMA ELECTRONICA    ";
    /// <summary>
    /// The leading and trailing spaces are part of the value and are printed as they stand.
    /// </summary>
    public string FirmaCtls { get; set; } = "             AUTORIZADO SIN FIRMA             ";
    public string FirmaNormal { get; set; } = "FIRMA:______________________________";
    
    
    /// <summary>
    /// Response and Trama start empty and are plain settable strings on the same object as the
    /// settings.
    /// </summary>
    public string Response { get; set; } = string.Empty;
    public string Trama { get; set; } = string.Empty;
}
