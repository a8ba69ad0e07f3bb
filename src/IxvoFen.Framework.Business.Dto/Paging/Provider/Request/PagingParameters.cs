/*
 * Plain settable holder for the page number and page size of IPagingParameters.
 */
using IxvoFen.Framework.Paging.Request;

namespace IxvoFen.Framework.Paging.Provider.Request;

public class PagingParameters : IPagingParameters
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}
