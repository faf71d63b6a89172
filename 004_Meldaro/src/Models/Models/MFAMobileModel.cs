namespace Meldaro.Models.Models
{
    /// <summary>
    /// Sign-in MFA state reported to the app.
    /// </summary>
    public class MFAMobileModel
    {
        /// <summary>
        /// Used by Android/Ios to determine if MFA for Meldaro is enabled
        /// </summary>
        public bool MFAEnabled { get; set; }
        /// <summary>
        /// Used to determine if the Mobile device needs to go through the MFA registration process
        /// </summary>
        public bool MFARegistrationKeyAvailable { get; set; }

        /// <summary>
        /// A free string; its values are not constrained by this class.
        /// </summary>
        public string MFAStatus { get; set; }

        public bool IsMFAPassed { get; set; }

        public bool IsMFARegistered { get; set; }
    }
}
