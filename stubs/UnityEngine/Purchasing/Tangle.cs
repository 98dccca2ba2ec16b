// Stands in for GooglePlayTangle and AppleTangle, which Unity IAP's obfuscator generates into a project.
// Plain stand-in: fixed bytes in place of the store keys; the validator stand-in does not read them.
using System.Text;

namespace UnityEngine.Purchasing.Security
{
    /// <summary>The Google Play public key (obfuscated in a real project).</summary>
    public class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return Encoding.ASCII.GetBytes("stand-in google play key");
        }
    }

    /// <summary>The Apple root certificate (obfuscated in a real project).</summary>
    public class AppleTangle
    {
        public static byte[] Data()
        {
            return Encoding.ASCII.GetBytes("stand-in apple root certificate");
        }
    }
}
