namespace Jalsanix.Payments.Service.Services;

/// <summary>
/// Minimal JSON envelope for a single value: { "value": ... }.
/// </summary>
public class ValueResponse<T>
{
    public ValueResponse(T value)
    {
        Value = value;
    }

    public T Value { get; }
}
