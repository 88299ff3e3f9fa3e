// Stand-in for DotNetOpenAuth.OAuth2: only the members that PICalc and the Google APIs stand-in call.
using System;
using System.Collections.Generic;

namespace DotNetOpenAuth.OAuth2
{
    /// <summary>
    /// What an authorization holds: its tokens, their dates and the scopes granted.
    /// </summary>
    public interface IAuthorizationState
    {
        Uri Callback { get; set; }

        string AccessToken { get; set; }

        string RefreshToken { get; set; }

        DateTime? AccessTokenIssueDateUtc { get; set; }

        DateTime? AccessTokenExpirationUtc { get; set; }

        HashSet<string> Scope { get; }
    }

    public class AuthorizationState : IAuthorizationState
    {
        public AuthorizationState(IEnumerable<string> scopes)
        {
            Scope = new HashSet<string>(scopes);
        }

        public Uri Callback { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTime? AccessTokenIssueDateUtc { get; set; }

        public DateTime? AccessTokenExpirationUtc { get; set; }

        public HashSet<string> Scope { get; }
    }

    /// <summary>
    /// Where an authorization server asks the user to sign in.
    /// </summary>
    public class AuthorizationServerDescription
    {
        public Uri AuthorizationEndpoint { get; set; }
    }
}
