/*
 * Declares Firebase analytics calls. An event can be sent alone, with one named parameter, or with
 * a string dictionary, and the user id can be set.
 */
using System.Collections.Generic;

namespace Meldaro.Services.Util.Interfaces
{
    public interface IFirebaseAnalyticService
    {
        void SendEvent(string eventId);
        void SendEvent(string eventId, string paramName, string value);
        void SendEvent(string eventId, IDictionary<string, string> parameters);
        void SetUserId(string userId);
    }
}
