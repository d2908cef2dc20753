namespace Jalsanix.Payments.Service.Classes;

/// <summary>
/// Where plain log lines are written (Program.cs passes the console).
/// </summary>
public record CustomLogOptions(Action<string> Output);
