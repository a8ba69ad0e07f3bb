/*
 * Multi-identifier lookup request with non-generic int, long and string subclasses; unlike the
 * delete range, Ids has no Required attribute, so null passes validation.
 */
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MDtoRequestFindRange<TId> : MDtoRequest
{
    public virtual TId[] Ids { get; set; }
}
public class MDtoRequestFindRangeByInts : MDtoRequestFindRange<int>
{
}
public class MDtoRequestFindRangeByLongs : MDtoRequestFindRange<long>
{
}
public class MDtoRequestFindRangeByStrings : MDtoRequestFindRange<string>
{
}
