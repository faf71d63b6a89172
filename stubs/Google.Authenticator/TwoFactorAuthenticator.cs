// Stand-in for GoogleAuthenticator (not served): authenticator set-up codes and PIN checks, done
// with the served Otp.NET (TOTP: 30-second steps, 6 digits) and QRCoder (the set-up QR image).
using System;
using System.Text;
using OtpNet;
using QRCoder;

namespace Google.Authenticator
{
    public class SetupCode
    {
        public string Account { get; set; }
        public string ManualEntryKey { get; set; }
        public string QrCodeSetupImageUrl { get; set; }
    }

    public class TwoFactorAuthenticator
    {
        /// <summary>
        /// Codes from this long before or after now are still accepted, for clocks that drift.
        /// </summary>
        private static readonly TimeSpan ClockDriftTolerance = TimeSpan.FromMinutes(5);

        public SetupCode GenerateSetupCode(string issuer, string accountTitleNoSpaces, string accountSecretKey, bool secretIsBase32, int qrPixelsPerModule)
        {
            var secret = Base32Encoding.ToString(Secret(accountSecretKey, secretIsBase32)).TrimEnd('=');
            var uri = $"otpauth://totp/{Uri.EscapeDataString(issuer)}:{Uri.EscapeDataString(accountTitleNoSpaces)}?secret={secret}&issuer={Uri.EscapeDataString(issuer)}";

            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(uri, QRCodeGenerator.ECCLevel.Q))
            {
                var png = new PngByteQRCode(data).GetGraphic(qrPixelsPerModule);
                return new SetupCode
                {
                    Account = accountTitleNoSpaces,
                    ManualEntryKey = secret,
                    QrCodeSetupImageUrl = "data:image/png;base64," + Convert.ToBase64String(png)
                };
            }
        }

        public bool ValidateTwoFactorPIN(string accountSecretKey, string twoFactorCodeFromClient, bool secretIsBase32)
        {
            if (string.IsNullOrEmpty(accountSecretKey) || string.IsNullOrEmpty(twoFactorCodeFromClient))
            {
                return false;
            }
            var steps = (int)(ClockDriftTolerance.TotalSeconds / 30);
            return new Totp(Secret(accountSecretKey, secretIsBase32)).VerifyTotp(twoFactorCodeFromClient.Trim(), out _, new VerificationWindow(steps, steps));
        }

        private static byte[] Secret(string key, bool isBase32)
        {
            return isBase32 ? Base32Encoding.ToBytes(key) : Encoding.UTF8.GetBytes(key);
        }
    }
}
