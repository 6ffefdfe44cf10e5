/*
 * Checks LexLicenseCheck against a licence service that refuses every key, and the start-up retry
 * for a key the installer stored. The retry reads the key, a retry counter and an
 * activate-upon-launch flag from the settings table. With the flag set, each call adds one to the
 * counter until it reaches three, and the key stays stored after every failure.
 */
using Xunit;

namespace BridgeChecker.Tests
{
    public class LicensingTests : TestEnvironment
    {
        /// <summary>
        /// Writes the three settings that retryForActivationIfNeeded reads, with the counter
        /// starting at 0.
        /// </summary>
        private static void StoreKeyAsTheInstallerDoes(bool activateUponLaunch)
        {
            BCDBUtils db = new BCDBUtils();
            db.SavePropertyInBCSetting(BCConstants.LICENSE_KEY, "ABCD-EFGH");
            db.SavePropertyInBCSetting(BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT, "0");
            db.SavePropertyInBCSetting(BCConstants.ACTIVATE_LICENSE_UPON_LAUNCH, activateUponLaunch ? "1" : "0");
        }

        [Fact]
        public void LicenceServiceRefusesEveryKey()
        {
            Assert.True(LexLicenseCheck.initLex());
            Assert.False(LexLicenseCheck.isValidProduct());

            // A refused key reports the key-does-not-exist code and message, and the product stays
            // invalid.
            LicenseInfo info = LexLicenseCheck.ActivateProductNew("ABCD-EFGH", "extra", false);

            Assert.Equal((int)BCConstants.ACTIVATION_CODES.AP_KeyDoesnotExists, info.statusCode);
            Assert.Equal("Invalid product key.", info.errorMessage);
            Assert.False(LexLicenseCheck.isValidProduct());
            // Deactivating when nothing is active gives a non-zero result.
            Assert.NotEqual(0, LexLicenseCheck.DeactivateProduct());
        }

        [Fact]
        public void StoredKeyIsTriedOncePerStartUpToThreeTimes()
        {
            StoreKeyAsTheInstallerDoes(true);

            LexLicenseCheck.retryForActivationIfNeeded();
            Assert.Equal("1", BCDBUtils.GetAppSettingsFor(BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT));

            // Three more calls after the first leave the counter at 3, so it stops counting at
            // that limit.
            for (int start = 0; start < 3; start++)
            {
                LexLicenseCheck.retryForActivationIfNeeded();
            }
            Assert.Equal("3", BCDBUtils.GetAppSettingsFor(BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT));
            Assert.Equal("ABCD-EFGH", BCDBUtils.GetAppSettingsFor(BCConstants.LICENSE_KEY));
            Assert.False(LexLicenseCheck.isValidProduct());
        }

        [Fact]
        public void StoredKeyIsNotTriedUnlessTheInstallerAskedForIt()
        {
            StoreKeyAsTheInstallerDoes(false);

            // With the flag at 0 the call does not try the key, and the counter stays at 0.
            LexLicenseCheck.retryForActivationIfNeeded();

            Assert.Equal("0", BCDBUtils.GetAppSettingsFor(BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT));
        }
    }
}
