namespace IxvoFen.Framework.Entity.Key.Base
{
    /// <summary>
    /// An entity keyed by one Id of type TKey.
    /// </summary>
    public interface IIdEntity<TKey>
    {
        TKey Id { get; set; }
    }
}
