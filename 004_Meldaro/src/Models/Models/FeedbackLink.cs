/*
 * Pairs a list of Feedback records with a LinkHeader from Meldaro.Api.Services.
 */
using Meldaro.Api.Services;
using Meldaro.Models.Database;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class FeedbackLink
    {
        public List<Feedback> Feedback { get; set; }

        public LinkHeader LinkHeader { get; set; }
    }
}
