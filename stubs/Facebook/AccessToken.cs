// Stands in for Facebook.Unity.AccessToken (Facebook SDK for Unity). Plain stand-in: the token the
// stand-in FB hands out on login.
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>The signed-in user's token and granted permissions.</summary>
    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions;
        }

        /// <summary>Null while signed out.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }

        public IEnumerable<string> Permissions { get; private set; }
    }
}
