/*
 * Batch request carrying an array of DTOs; Required rejects null but accepts an empty array.
 */
using System.ComponentModel.DataAnnotations;
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MDtoRequestRange<TDto> : MDtoRequest
{
    [Required]
    public TDto[] Data { get; set; }
}
