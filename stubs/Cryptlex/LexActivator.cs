// Stand-in for the Cryptlex LexActivator licence library and its activation server, which can't
// be had here. It always refuses: no product key is accepted, nothing is ever activated, and
// deactivation fails. Only the members the programs call are here.
using System;

namespace Cryptlex
{
    public class LexActivatorException : Exception
    {
        public int Code { get; private set; }

        public LexActivatorException(int code, string message) : base(message)
        {
            Code = code;
        }
    }

    public static class LexActivator
    {
        public const int LA_OK = 0;
        public const int LA_FAIL = 1;
        public const int LA_E_PKEY = 43;
        public const int LA_E_INET = 44;
        public const int LA_E_DEACT_LIMIT = 45;

        private static string productFile;

        public static int SetProductFile(string filePath)
        {
            productFile = filePath;
            return LA_OK;
        }

        public static int SetProductKey(string productKey)
        {
            if (productFile == null)
            {
                throw new LexActivatorException(LA_FAIL, "The product file is not set.");
            }
            return LA_OK;
        }

        public static int SetExtraActivationData(string extraData)
        {
            return LA_OK;
        }

        /// <summary>
        /// The activation server refuses every key.
        /// </summary>
        public static int ActivateProduct()
        {
            return LA_E_PKEY;
        }

        public static int IsProductActivated()
        {
            return LA_FAIL;
        }

        public static int DeactivateProduct()
        {
            return LA_FAIL;
        }

        public static string GetLicenseUserName()
        {
            throw new LexActivatorException(LA_FAIL, "The product is not activated.");
        }

        public static string GetLicenseUserEmail()
        {
            throw new LexActivatorException(LA_FAIL, "The product is not activated.");
        }
    }
}
