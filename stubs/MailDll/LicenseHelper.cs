// Stand-in for Limilabs Mail.dll (not served here). It has no licence, and says so. No Limilabs code.
namespace Limilabs.Mail.Licensing
{
    public enum LicenseStatus
    {
        NoLicense = 1
    }

    public static class LicenseHelper
    {
        public static LicenseStatus GetLicenseStatus()
        {
            return LicenseStatus.NoLicense;
        }
    }
}
