namespace IxvoFen.Framework.Repository.Model.Results;

/// <summary>
/// What one batch save gives back: the entities it created, updated and deleted.
/// </summary>
public class MSaveRangeResults<TEntity>
{
    public IEnumerable<TEntity> CreateEntities { get; set; }
    public IEnumerable<TEntity> UpdateEntities { get; set; }
    public IEnumerable<TEntity> DeleteEntities { get; set; }
}
