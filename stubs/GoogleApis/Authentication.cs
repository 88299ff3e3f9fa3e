// Stand-in for the Google APIs client's OAuth2 sign-in (Google.Apis.Authentication): a plain
// stand-in for Google's sign-in service. Its sign-in page is a file on this machine, and any code
// that is not empty is taken.
using System;
using System.IO;
using DotNetOpenAuth.OAuth2;

namespace Google.Apis.Authentication
{
    /// <summary>
    /// What a service asks for its authorization.
    /// </summary>
    public interface IAuthenticator
    {
        IAuthorizationState Authorize();
    }

    /// <summary>
    /// The folder on this machine that stands in for Google's servers.
    /// </summary>
    internal static class StandIn
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google stand-in");
    }
}

namespace Google.Apis.Authentication.OAuth2
{
    public static class GoogleAuthenticationServer
    {
        public static readonly AuthorizationServerDescription Description = new AuthorizationServerDescription
        {
            AuthorizationEndpoint = new Uri(Path.Combine(StandIn.Folder, "sign-in.html"))
        };
    }

    /// <summary>
    /// Asks the program for the authorization state when the service first needs it.
    /// </summary>
    public class OAuth2Authenticator<T> : IAuthenticator
    {
        public OAuth2Authenticator(T client, Func<T, IAuthorizationState> authProvider)
        {
            this.client = client;
            this.authProvider = authProvider;
        }

        public IAuthorizationState Authorize()
        {
            if (state == null)
            {
                state = authProvider(client);
            }
            return state;
        }

        private T client;

        private Func<T, IAuthorizationState> authProvider;

        private IAuthorizationState state;
    }
}

namespace Google.Apis.Authentication.OAuth2.DotNetOpenAuth
{
    /// <summary>
    /// An installed program's client of the authorization server.
    /// </summary>
    public class NativeApplicationClient
    {
        /// <summary>
        /// The callback of the out-of-band flow, where the user copies the code by hand.
        /// </summary>
        public const string OutOfBandCallbackUrl = "urn:ietf:wg:oauth:2.0:oob";

        public NativeApplicationClient(AuthorizationServerDescription description, string clientId, string clientSecret)
        {
            this.description = description;
            this.clientId = clientId;
        }

        /// <summary>
        /// Writes the sign-in page, which shows a code to paste into the program, and gives its Uri.
        /// </summary>
        public Uri RequestUserAuthorization(IAuthorizationState state)
        {
            string code = new Random().Next(100000000, 1000000000).ToString();
            Directory.CreateDirectory(StandIn.Folder);
            File.WriteAllText(description.AuthorizationEndpoint.LocalPath,
                "<html><body><p>Google sign-in stand-in: " + clientId + " asks for " + string.Join(" ", state.Scope) + ".</p>" +
                "<p>Copy this code and paste it into the program: <b>" + code + "</b></p></body></html>");
            return description.AuthorizationEndpoint;
        }

        /// <summary>
        /// Takes the code that the user pasted and sets the state's tokens and their dates.
        /// </summary>
        public IAuthorizationState ProcessUserAuthorization(string authCode, IAuthorizationState state)
        {
            if (string.IsNullOrEmpty(authCode))
            {
                throw new ArgumentException("No authorization code was given.", "authCode");
            }
            state.AccessToken = Guid.NewGuid().ToString("N");
            state.RefreshToken = Guid.NewGuid().ToString("N");
            state.AccessTokenIssueDateUtc = DateTime.UtcNow;
            state.AccessTokenExpirationUtc = DateTime.UtcNow.AddHours(1);
            return state;
        }

        private AuthorizationServerDescription description;

        private string clientId;
    }
}
