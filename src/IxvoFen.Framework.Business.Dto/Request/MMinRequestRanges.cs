/*
 * Compact batch request whose two leading arrays hold raw strings while the identifier array takes
 * TId; the non-generic and string variants both set TId to string.
 */
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MMinRequestRanges : MMinRequestRanges<string>
{ }
public class MMinRequestRangesString : MMinRequestRanges<string>
{
}
public class MMinRequestRangesInt : MMinRequestRanges<int>
{
}
public class MMinRequestRangesLong : MMinRequestRanges<long>
{
}
public class MMinRequestRanges<TId> : MMinRequest
{
    public string[] CD { get; set; }
    public string[] UD { get; set; }
    public TId[] DI { get; set; }
}
