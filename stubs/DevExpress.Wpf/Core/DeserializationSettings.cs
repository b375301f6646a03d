// Stand-in for DevExpress.Utils.DeserializationSettings (DevExpress core): the types that saved layouts
// are allowed to create, beyond the vendor's own.
namespace DevExpress.Utils;

public static class DeserializationSettings
{
    static readonly HashSet<Type> trustedClasses = new();

    public static void RegisterTrustedClass(Type type)
    {
        lock (trustedClasses)
            trustedClasses.Add(type);
    }
}
