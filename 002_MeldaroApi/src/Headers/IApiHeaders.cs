using System.Collections.Generic;

namespace Meldaro.Api.Headers
{
    /// <summary>
    /// Interface for API headers attached to a request.
    /// </summary>
    public interface IApiHeaders
    {
        /// <summary>
        /// Returns all headers as a list of string key & string value pairs.
        /// </summary>
        List<KeyValuePair<string, string?>> All { get; }

        /// <summary>
        /// Returns true if there are any headers.
        /// </summary>
        bool HasHeaders();
    }
}
