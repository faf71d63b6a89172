/*
 * Request body for IUserRequestBody: a role number and three switches that select which links to
 * include.
 */
using Newtonsoft.Json;
using Meldaro.Models.Models.Interfaces;
using System.ComponentModel;

namespace Meldaro.Models.Models
{
    public class UserRequestBody : IUserRequestBody
    {
        /// <summary>
        /// Newtonsoft uses these DefaultValue attributes only when DefaultValueHandling is Ignore
        /// or Populate; otherwise Role is written even when it is 0.
        /// </summary>
        [JsonProperty("Role"), DefaultValue(0)]
        public int Role { get; set; }

        [JsonProperty("WithLearningAimLink"), DefaultValue(0)]
        public bool WithLearningAimLink { get; set; }

        [JsonProperty("WithUnitLink")]
        public bool WithUnitLink { get; set; }

        [JsonProperty("WithAdditionalLink")]
        public bool WithAdditionalLink { get; set; }
    }
}
