/*
 * Compact counterpart of the ranges response, holding three string arrays and three nullable
 * counts, all virtual and set independently.
 */
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Business.Dto.Response;

public class MMinResponseRanges : MMinResponse
{
    public virtual string[] CD { get; set; }
    public virtual string[] UD { get; set; }
    public virtual string[] DD { get; set; }

    public virtual int? TC { get; set; }
    public virtual int? TU { get; set; }
    public virtual int? TD { get; set; }
}
