/*
 * Stand-in for the separate licence-reading component that DataManager asks before every
 * licence-gated job. That component is not part of this code and no key for it exists here, so
 * this stand-in never finds a valid licence: it has no licence to give, and every check refuses.
 */
using System;

namespace BraviDor.Data.Licensing
{
    public class LicenseInfo
    {
    }

    public interface ILicenseManager
    {
        LicenseInfo GetCurrentLicense();
        LicenseInfo ReadLicense(string path);
        LicenseInfo TryGetLicense();
        void CheckLicenseGracePeriod();
        void CheckLicense();
        void CheckLicense(int numberOfObjects, int exceedingObject);
    }

    public class LicenseManager : ILicenseManager
    {
        public const string NoValidLicenseMessage = "No valid licence was found.";

        public LicenseInfo GetCurrentLicense() => null;

        public LicenseInfo TryGetLicense() => null;

        public LicenseInfo ReadLicense(string path) => throw new InvalidOperationException(NoValidLicenseMessage);

        public void CheckLicenseGracePeriod() => throw new InvalidOperationException(NoValidLicenseMessage);

        public void CheckLicense() => throw new InvalidOperationException(NoValidLicenseMessage);

        public void CheckLicense(int numberOfObjects, int exceedingObject) => throw new InvalidOperationException(NoValidLicenseMessage);
    }
}
