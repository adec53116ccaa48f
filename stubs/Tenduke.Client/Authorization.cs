// Stand-in for the Tenduke.Client sign-in SDK: the authorization-code grant flow (arguments, authorize URI, the base class
// the launcher's browser-window authorization derives from, and the token response it keeps).
using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Tenduke.Client.Config;
using Tenduke.Client.Util;

namespace Tenduke.Client.Authorization
{
    public class AuthorizationCodeGrantArgs
    {
        /// <summary>PKCE code verifier; sent with the token request, its challenge with the authorize request.</summary>
        public string CodeVerifier { get; set; }

        public AuthorizationCodeGrantArgs WithNewCodeVerifier()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            CodeVerifier = OAuthUtil.Base64Url(bytes);
            return this;
        }
    }

    /// <summary>Tokens received from the token endpoint.</summary>
    public class AccessTokenResponse
    {
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        public long ExpiresIn { get; set; }
        public string RefreshToken { get; set; }
        public string IdToken { get; set; }
    }

    /// <summary>Outcome of an authorization: the token response and when it was received (UTC); null until then.</summary>
    public abstract class AuthorizationInfo
    {
        public AccessTokenResponse AccessTokenResponse { get; protected set; }
        public DateTime? Received { get; protected set; }
    }

    public abstract class Authorization<TConfig, TArgs> : AuthorizationInfo
        where TConfig : IBrowserBasedAuthorizationConfig
        where TArgs : AuthorizationCodeGrantArgs
    {
        public TConfig OAuthConfig { get; set; }

        /// <summary>Runs the whole sign-in and returns the authorization response read from the redirect.</summary>
        public abstract string AuthorizeSync(TArgs args);

        protected virtual void OnStarted() { }
        protected virtual void OnBeforeAuthorization(TArgs args, Uri authorizeUri) { }
        protected virtual void OnCancelled(TArgs args, Uri authorizeUri) { }
        protected virtual void OnAfterAuthorization(TArgs args, Uri authorizeUri, NameValueCollection queryParams) { }

        /// <summary>Reads the redirect's query: an OAuth error is thrown, otherwise the authorization code is returned.</summary>
        protected virtual string ReadAuthorizationResponse(TArgs args, NameValueCollection queryParams)
        {
            string error = queryParams[FormParameter.Error];
            if (error != null)
                throw new InvalidOperationException($"Authorization failed: {error} {queryParams[FormParameter.ErrorDescription]}");
            return queryParams[FormParameter.Code];
        }

        /// <summary>Keeps the token response once its ID token is verified with the signer key.</summary>
        protected void ReadAccessTokenResponse(JObject response, RSA signerKey)
        {
            var tokens = new AccessTokenResponse
            {
                AccessToken = (string)response["access_token"],
                TokenType = (string)response["token_type"],
                ExpiresIn = (long?)response["expires_in"] ?? 0,
                RefreshToken = (string)response["refresh_token"],
                IdToken = (string)response["id_token"]
            };
            if (tokens.AccessToken == null)
                throw new InvalidOperationException("Token response holds no access token");
            if (signerKey != null && !IsSignedBy(tokens.IdToken, signerKey))
                throw new InvalidOperationException("ID token is missing or not signed by the licence server");

            AccessTokenResponse = tokens;
            Received = DateTime.UtcNow;
        }

        private static bool IsSignedBy(string jwt, RSA key)
        {
            string[] parts = jwt?.Split('.');
            if (parts == null || parts.Length != 3)
                return false;
            try
            {
                return key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), OAuthUtil.FromBase64Url(parts[2]),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }

    public static class AuthorizationUri
    {
        public static Uri BuildAuthorizationUri(IBrowserBasedAuthorizationConfig config, string responseType, AuthorizationCodeGrantArgs args)
        {
            var query = new StringBuilder();
            void Add(string name, string value)
            {
                if (value != null)
                    query.Append(query.Length == 0 ? "" : "&").Append(name).Append('=').Append(Uri.EscapeDataString(value));
            }

            Add("response_type", responseType);
            Add("client_id", config.ClientID);
            Add("redirect_uri", config.RedirectUri);
            Add("scope", config.Scope);
            if (args?.CodeVerifier != null)
            {
                using (var sha = SHA256.Create())
                    Add("code_challenge", OAuthUtil.Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(args.CodeVerifier))));
                Add("code_challenge_method", "S256");
            }

            return new Uri(config.AuthzUri + (config.AuthzUri.Contains("?") ? "&" : "?") + query);
        }
    }
}
