/*
 * Holds an Assessment with its secondary and support methods, kept both as Method objects and as
 * strings, plus Dirty and ReadOnly flags that callers set.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class AssessmentDraft : IAssessmentDraft
    {
        public Assessment Assessment { get; set; }
        public List<Method> SecondaryMethodObjects { get; set; }
        public List<Method> SupportMethodObjects { get; set; }
        public string SecondaryMethodsString { get; set; }
        public string SupportMethodsString { get; set; }
        public bool Dirty { get; set; }
        public bool ReadOnly { get; set; }
    }
}
