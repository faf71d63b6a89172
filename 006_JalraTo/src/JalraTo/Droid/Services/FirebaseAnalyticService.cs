using System.Collections.Generic;
using System.Linq;
using Android.Util;
using Meldaro.Services.Util.Interfaces;

namespace JalraTo.Droid.Services
{
    /// <summary>
    /// Analytics events. This build has no analytics service to send them to, so each event is
    /// written to the device log.
    /// </summary>
    public class FirebaseAnalyticService : IFirebaseAnalyticService
    {
        private const string TAG = "Analytics";

        private string _userId;

        public void SendEvent(string eventId)
        {
            SendEvent(eventId, new Dictionary<string, string>());
        }

        public void SendEvent(string eventId, string paramName, string value)
        {
            SendEvent(eventId, new Dictionary<string, string> { { paramName, value } });
        }

        public void SendEvent(string eventId, IDictionary<string, string> parameters)
        {
            Log.Info(TAG, $"{eventId} user={_userId} {string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value))}");
        }

        public void SetUserId(string userId)
        {
            _userId = userId;
        }
    }
}
