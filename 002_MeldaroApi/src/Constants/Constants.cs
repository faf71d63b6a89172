/*
 * Holds the JSON media type string used when building request content.
 */
namespace Meldaro.Api.Constants
{
    public class Constants
    {
        public static string APPLICATION_JSON = "application/json";
    }
}
