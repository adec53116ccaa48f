namespace Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth
{
    /// <summary>The tokens of a sign-in, as handed to the licence service.</summary>
    public sealed class AuthTokenDto
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string IdToken { get; set; }
        public string TokenType { get; set; }
        public long ExpiresIn { get; set; }
        /// <summary>Unix time (seconds) the tokens were received.</summary>
        public long IssuedAt { get; set; }
    }
}
