/*
 * Carries identifiers to delete; Required rejects a null array but lets an empty one through.
 */
using System.ComponentModel.DataAnnotations;
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MDtoRequestDeleteRange<TId> : MDtoRequest
{
    [Required]
    public TId[] Ids { get; set; }
}
