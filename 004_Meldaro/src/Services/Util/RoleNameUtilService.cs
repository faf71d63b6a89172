/*
 * Maps numeric role codes to display names using a fixed table. Every code in the table is
 * distinct, so each code matches at most one name.
 */
using System.Collections.Generic;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    public class RoleNameUtilService : IRoleNameUtilService
    {
        private readonly Dictionary<string, int> _roles = new Dictionary<string, int>
        {
            { "Learner", 1 },
            { "Learner Archived", 2 },
            { "Trainee Assessor", 4 },
            { "Assessor", 5 },
            { "Reviewer", 7 },
            { "Internal Verifier", 10 },
            { "Lead Internal Verifier", 11 },
            { "Archived Trainee Assessor", 34 },
            { "Archived Assessor", 35 },
            { "Observer", 45 },
            { "External Verifier", 50 },
            { "Centre Monitor", 60 },
            { "User Manager", 62 },
            { "Centre Manager", 65 },
            { "Business Support Administrator", 93 },
            { "API User", 99 },
            { "Administrator", 100 },
            { "Archived Internal Verifier", 310 }
        };

        /// <summary>
        /// Scans the table for the entry whose value equals myRole and returns its key, so 35 gives
        /// "Archived Assessor". Any code absent from the table, such as 3, gives "Role Unknown".
        /// </summary>
        public string GetRoleNames(int myRole)
        {
            foreach (var pair in _roles)
            {
                if (pair.Value == myRole)
                {
                    return pair.Key;
                }
            }

            return "Role Unknown";
        }
    }
}
