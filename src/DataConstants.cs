/*
 * Holds the token key string and its ASCII bytes, which are encoded again on each access.
 */
using System.Text;

namespace DALTATO.ApiCoreBase
{
    public static class DataConstants
    {
        public static string TokenKey { get { return "TOKEN_KEY_PLACEHOLDER"; } }
        public static byte[] TokenKeyBytes => Encoding.ASCII.GetBytes(DataConstants.TokenKey);
    }
}
