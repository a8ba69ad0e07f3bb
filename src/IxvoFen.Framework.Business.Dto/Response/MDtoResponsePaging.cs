/*
 * Response returning a DTO array together with paging MetaData from the paging provider; neither
 * property is virtual.
 */
using IxvoFen.Framework.Business.Dto.Response;
using IxvoFen.Framework.Paging.Provider.Response;

namespace IxvoFen.Framework.Business.Dto.Response;

public class MDtoResponsePaging<TDto> : MDtoResponse
{
    public TDto[] Data { get; set; }
    public MetaData MetaData { get; set; }
}
