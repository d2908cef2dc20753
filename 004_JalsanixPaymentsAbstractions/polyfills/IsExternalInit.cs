// net48 no trae IsExternalInit; lo necesitan las propiedades init de los modelos.
namespace System.Runtime.CompilerServices
{
    internal static class IsExternalInit { }
}
