/*
 * Holds shared defaults: a recording file name, a float tolerance, range lengths and byte sizes.
 */
namespace Meldaro.Constants
{
    /// <summary>
    ///  This class holds values that are required across all apps
    /// </summary>
    public static class Constants
    {
		public const string DefaultFileName = "ARS_recording.wav";
		public const float NearZero = 1E-11f;
		public const int DefaultAssessmentRange = 30;
		public const int DefaultPlanTaskRange = 30;
		public const int DefaultReviewRangeFrom = 30;
		public const int DefaultReviewRangeTo = 30;
		public const int ReviewVisitDefaultPeriod = 60;
		public const int DefaultPlanRangeFrom = 30;
		public const int DefaultPlanRangeTo = 30;
        /// <summary>
        /// 30 × 1024 × 1024 = 31,457,280 bytes, which is thirty times MegaByte.
        /// </summary>
        public const int DefaultMaxUpload = (1024 * 1024 * 30);
        public const int MegaByte = (1024 * 1024);
    }
}
