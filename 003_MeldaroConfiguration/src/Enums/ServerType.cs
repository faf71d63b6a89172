/*
 * Names each server environment; None is the default zero value and has no matching server record.
 */
namespace Meldaro.Configuration.Enums
{
    public enum ServerType
    {
        None,
        Live,
        Beta,
        QA,
        Demo,
        Office,
        UAT1,
        UAT2,
        Development,
        DevelopmentDevice
    }
}
