/*
 * Single-identifier lookup request with non-generic subclasses for int, long and string keys; Id
 * is virtual so derived types can override it.
 */
using System.ComponentModel.DataAnnotations;
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MDtoRequestFind<TId>:MDtoRequest
{
    [Required]
    public virtual TId Id { get; set; }
}

public class MDtoRequestFindByInt : MDtoRequestFind<int>
{ }
public class MDtoRequestFindByLong : MDtoRequestFind<long>
{ }
public class MDtoRequestFindByString : MDtoRequestFind<string>
{ }
