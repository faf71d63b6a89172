using System;
using System.Text.RegularExpressions;

namespace Meldaro.Api.Services
{
    /// <summary>
    /// The links of an HTTP Link header. Never null: an absent header gives no links.
    /// </summary>
    public class LinkHeader
    {
        public string NextLink { get; set; }

        /// <summary>
        /// Reads entries of the form &lt;url&gt;; rel="next", separated by commas.
        /// </summary>
        public static LinkHeader LinksFromHeader(string linkHeaderStr)
        {
            var linkHeader = new LinkHeader();

            if (string.IsNullOrEmpty(linkHeaderStr))
            {
                return linkHeader;
            }

            foreach (var link in linkHeaderStr.Split(','))
            {
                var match = Regex.Match(link, "<(.*)>.*rel=\"?([^\";]*)\"?", RegexOptions.IgnoreCase);
                if (match.Success && string.Equals(match.Groups[2].Value.Trim(), "next", StringComparison.OrdinalIgnoreCase))
                {
                    linkHeader.NextLink = match.Groups[1].Value;
                }
            }

            return linkHeader;
        }
    }
}
