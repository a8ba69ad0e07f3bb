/*
 * Lightweight base request with two string properties; it does not derive from MDtoRequest and has
 * no JsonIgnore markings.
 */
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MMinRequest
{
    public string LC { get; set; }
    public string MC { get; set; }
}
