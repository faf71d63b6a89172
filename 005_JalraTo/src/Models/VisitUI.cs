using System;
using Meldaro.Enums;
using Meldaro.Models.Database;

namespace JalraTo.Models
{
    /// <summary>
    /// An existing visit as offered for a plan's next visit; ID is the visit's type.
    /// </summary>
    public class VisitUI
    {
        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public string Location { get; set; }

        public string Type { get; set; }

        public VisitType ID { get; set; }

        public string Title { get; set; }

        public Visit Visit { get; set; }
    }
}
