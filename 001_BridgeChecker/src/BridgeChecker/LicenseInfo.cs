namespace BridgeChecker
{
    /// <summary>
    /// Result of an activation: statusCode 0 is success, 1 a temporary failure worth one more try,
    /// -100 and -101 are BCConstants.ACTIVATION_CODES.
    /// </summary>
    public class LicenseInfo
    {
        public int statusCode;
        public string errorMessage;
        public string ownerName;
        public string email;
    }
}
