namespace IxvoFen.Framework.Paging.Provider.Response;

/// <summary>
/// The figures of one page: where it stands and how many rows and pages there are in all.
/// </summary>
public class MetaData
{
    public int CurrentPage { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    public int TotalPages { get; set; }
}
