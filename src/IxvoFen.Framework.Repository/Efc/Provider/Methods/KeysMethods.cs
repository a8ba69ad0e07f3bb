namespace IxvoFen.Framework.Repository.Efc.Provider.Methods;

public static class KeysMethods
{
    /// <summary>
    /// True when both key arrays hold equal values in the same order.
    /// </summary>
    public static bool IsEqualWithKeys(object[] keys, object[] otherKeys)
    {
        return keys.SequenceEqual(otherKeys);
    }
}
