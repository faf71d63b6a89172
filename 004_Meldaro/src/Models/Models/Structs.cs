/*
 * Plain value-type holders: DialogInfo carries one dialog's texts and variant, MinimumUserDetail a
 * first and last name.
 */
using Meldaro.Enums;
using System;

namespace Meldaro.Models.Models
{
    public struct DialogInfo
    {
        public String Title;
        public String Body;
        public String ButtonText;
        public DialogVariant Variant;
    }
    public struct MinimumUserDetail
    {
        public string FirstName;
        public string LastName;
    }
}
