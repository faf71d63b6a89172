/*
 * Holds a User with three include flags (additional, unit and standard) for
 * IUserSessionStateHolder. The empty constructor leaves User null and every flag false.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class UserSessionStateHolder : IUserSessionStateHolder
    {
        public UserSessionStateHolder()
        {
        }

        public User User { get; set; }
        public bool IncludeAdditional { get; set; }
        public bool IncludeUnit { get; set; }
        public bool IncludeStandard { get; set; }
    }
}
