namespace IxvoFen.Framework.Paging.Request;

/// <summary>
/// Selects one page: PageNumber starts at 1, PageSize is the number of rows a page holds.
/// </summary>
public interface IPagingParameters
{
    int PageNumber { get; set; }
    int PageSize { get; set; }
}
