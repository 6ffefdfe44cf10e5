namespace BridgeChecker
{
    /// <summary>
    /// Cipher of the installer parameters and the management profile: BCManager's TripleDES
    /// Encrypt and Decrypt, so that what one writes the other reads.
    /// </summary>
    public class CryptorEngine
    {
        public string Encrypt(string toEncrypt, bool useHashing)
        {
            return new BCManager().Encrypt(toEncrypt, useHashing);
        }

        public static string Decrypt(string cipherString, bool useHashing)
        {
            return new BCManager().Decrypt(cipherString, useHashing);
        }
    }
}
