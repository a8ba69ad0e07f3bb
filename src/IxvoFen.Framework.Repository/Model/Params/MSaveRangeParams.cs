namespace IxvoFen.Framework.Repository.Model.Params;

/// <summary>
/// What one batch save is given: the entities to create, to update and to delete.
/// </summary>
public class MSaveRangeParams<TEntity>
{
    public IEnumerable<TEntity> CreateEntities { get; set; }
    public IEnumerable<TEntity> UpdateEntities { get; set; }
    public IEnumerable<TEntity> DeleteEntities { get; set; }
}
