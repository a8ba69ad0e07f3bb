/*
 * Carries one identifier to delete; Required rejects only null, so a value-type default such as 0
 * still passes.
 */
using System.ComponentModel.DataAnnotations;
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MDtoRequestDelete<TId> : MDtoRequest
{
    [Required]
    public TId Id { get; set; }
}
