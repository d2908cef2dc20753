namespace Jalsanix.Payments.Service.Services;

/// <summary>
/// Minimal JSON envelope for a single value: { "value": ... }.
/// </summary>
public class u<T>
{
    public u(T value)
    {
        Value = value;
    }

    public T Value { get; }
}
