/*
 * Pairs a payload of type T with PagingParameters; neither property is Required, so either may
 * arrive null.
 */
using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Paging.Provider.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MDtoRequestPaging<T> : MDtoRequest
{
    public T Data { get; set; }
    public PagingParameters PagingParams { get; set; }
}
