using System.Collections.Generic;

namespace Meldaro.Models
{
    /// <summary>
    /// The texts the screens show by key, in English; an unknown key is shown as it is.
    /// </summary>
    public static class Translate
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "PrimaryMethodNothingSelected", "Select a primary method" },
            { "WrittenQuestionNothingSelected", "Select a written question form" },
            { "NoPrimaryMethodForTaskMessage", "No primary method" },
            { "View", "View instructions" },
            { "EditInstructions", "Edit instructions" }
        };

        public static string GetString(string key)
        {
            return Texts.TryGetValue(key, out var text) ? text : key;
        }
    }
}
