// Stand-in for the SoftwareKey InstantPLUS licence library (com.softwarekey.ClientLib), which is
// outside code and not available here. It always refuses: it reads no key and no data file.
namespace com.softwarekey.ClientLib.InstantPLUS
{
    /// <summary>
    /// Licence check entry point.
    /// </summary>
    public static class Ip2LibManaged
    {
        private const int LICENSE_REFUSED = 0;

        /// <summary>
        /// Checks the licence; this stand-in refuses every call.
        /// </summary>
        public static int CallInstantPLUS(int mode, string publicKey, string dataFile)
        {
            return LICENSE_REFUSED;
        }
    }
}
