using Newtonsoft.Json;

namespace Meldaro.Models
{
    /// <summary>
    /// Helpers shared by the app and the core library.
    /// </summary>
    public static class CommonFunctions
    {
        /// <summary>
        /// Reads records kept as JSON in the app's database: members the JSON lacks keep their
        /// defaults, and loops back to a record are left out.
        /// </summary>
        public static JsonSerializerSettings GetJsonSerializerSettingsForAppDatabase()
        {
            return new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
        }
    }
}
