/*
 * Holds a user together with three flags that choose whether additional, unit and standard data
 * are included.
 */
using Meldaro.Models.Database;

namespace Meldaro.Models.Models.Interfaces
{
    public interface IUserSessionStateHolder
    {
        User User { get; set; }
        bool IncludeAdditional { get; set; }
        bool IncludeUnit { get; set; }
        bool IncludeStandard { get; set; }
    }
}
