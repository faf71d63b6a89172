/*
 * Named colour values as CSS-style hex strings, grouped into families of numbered shades; in every
 * family a higher number gives a darker shade.
 */
namespace Meldaro.Constants
{
    public class ColourConstants
    {
        /// <summary>
        /// Three-digit entries are shorthand that doubles each digit, so #5af means #55aaff and
        /// #000 means #000000; anything parsing these must accept both lengths, since BLUE_300 and
        /// others use six digits.
        /// </summary>
        public const string BLACK = "#000";
        public const string BLUE_100 = "#5af";
        public const string BLUE_200 = "#27f";
        public const string BLUE_300 = "#0066ff";
        public const string BLUE_400 = "#05d";
        public const string CHARCOAL_100 = "#646A74";
        public const string CHARCOAL_200 = "#444d57";
        public const string CHARCOAL_300 = "#3b434b";
        public const string CHARCOAL_400 = "#323942";
        public const string CHARCOAL_500 = "#272d37";
        public const string GREY_100 = "#f9f9f9";
        public const string GREY_200 = "#f2f2f2";
        public const string GREY_300 = "#ebebeb";
        public const string GREY_400 = "#e2e2e2";
        public const string GREY_500 = "#dcdcdc";
        public const string GREY_600 = "#bbc0c4";
        public const string GREY_700 = "#a0a6ac";
        public const string GREY_800 = "#818991";
        public const string ORANGE_100 = "#ff871f";
        public const string ORANGE_200 = "#da6600";
        public const string ORANGE_300 = "#cc5f00";
        public const string PURPLE_100 = "#9d90f4";
        public const string PURPLE_200 = "#7761e5";
        public const string PURPLE_300 = "#6645dd";
        public const string RED_100 = "#ffc4e3";
        public const string RED_200 = "#f96e7f";
        public const string RED_300 = "#eb0a37";
        public const string TEAL_100 = "#acfcf8";
        public const string TEAL_200 = "#80e4e4";
        public const string TEAL_300 = "#36cdcd";
        public const string WHITE = "#fff";
        public const string YELLOW_100 = "#fcf0ac";
        public const string YELLOW_200 = "#fe7";
        public const string YELLOW_300 = "#fd3";
    }
}
