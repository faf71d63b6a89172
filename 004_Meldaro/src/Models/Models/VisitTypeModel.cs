/*
 * Pairs a VisitType enum value, held as ID, with a string Title.
 */
using Meldaro.Enums;

namespace Meldaro.Models.Models
{
    public class VisitTypeModel
    {
        public VisitType ID { get; set; }
        public string Title { get; set; }
    }
}
