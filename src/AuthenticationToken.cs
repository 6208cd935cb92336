/*
 * Holds the user, hardware and client version values that authenticated requests send to the
 * server as a query string.
 */
namespace WelriVo
{
    public class AuthenticationToken
    {
        public string User
        {
            get; set;
        }

        public string HwId
        {
            get; set;
        }

        public string ClientVersion
        {
            get; set;
        }

        // Identifies the registered user to the server.
        public string CreateUriQuery()
        {
            // Null values become empty, and each value is percent-encoded, so "a b&c" is sent as
            // "a%20b%26c".
            return $"User={System.Uri.EscapeDataString(User ?? string.Empty)}&HwId={System.Uri.EscapeDataString(HwId ?? string.Empty)}&ClientVersion={System.Uri.EscapeDataString(ClientVersion ?? string.Empty)}";
        }
    }
}
