/*
 * Holds one setting as a raw string Value, with no parsing or default applied here.
 */
namespace Meldaro.Models.Models
{
    public class SettingValue
    {
        public string Value { get; set; }
    }
}
