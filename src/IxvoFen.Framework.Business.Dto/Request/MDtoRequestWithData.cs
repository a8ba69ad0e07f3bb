/*
 * Carries one DTO as Data and shares the MDtoRequest name through generic arity; Data is marked
 * Required.
 */
using System.ComponentModel.DataAnnotations;
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MDtoRequest<TDto> : MDtoRequest
{
    [Required]
    public TDto Data { get; set; }
}
