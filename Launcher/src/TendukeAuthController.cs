/*
 * Wraps a Tenduke Windows client behind ITendukeSession so the launcher can sign in or activate
 * through an embedded browser window and read back the resulting tokens. Initialize must run
 * first: it builds a PKCE-enabled authorization-code configuration from the supplied
 * TendukeConfiguration and hands it to the client. Until then, ConfigureNetwork and Activate
 * return without doing anything. Both set the RSA signer key, subscribe to the client's window
 * event and start a flow, and the handler styles each browser window it receives.
 */
using System.Security.Cryptography;
using Zaltaria.Prodigi.Launcher.Models.LMS;
using Zaltaria.Prodigi.Launcher.Windows.Wrappers.Auth.WebView2;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth;
using Zaltaria.Prodigi.ProdigiCommon.DI;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Images.Icons;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Resources.Launcher;
using Tenduke.Client.Config;

/// <summary>
/// The single client instance lives as long as the controller, so its authorization state carries
/// across calls.
/// </summary>
internal sealed class TendukeAuthController : ITendukeSession
{
    private WebView2WinFormBrowserWindow _authorizationDialog;
    private AuthorizationCodeGrantConfig _codeGrantConfig;
    private TendukeConfiguration _tendukeConfiguration;
    private readonly TendukeWinClient _client = new TendukeWinClient();

    public string GetSessionToken()
    {
        // Returns the client's computer identifier, not an OAuth token.
        return _client.ComputerId;
    }
    
    public AuthTokenDto AuthToken
    {
        get
        {
            // Callers get null rather than an empty DTO when nothing is authorized.
            if (!_client.IsAuthorized())
            { return null; }

            // IssuedAt comes from the time the authorization was received, converted with
            // UtcTimestamp.
            return new AuthTokenDto
            {
                ExpiresIn = _client.Authorization.AccessTokenResponse.ExpiresIn,
                AccessToken = _client.Authorization.AccessTokenResponse.AccessToken,
                RefreshToken = _client.Authorization.AccessTokenResponse.RefreshToken,
                IdToken = _client.Authorization.AccessTokenResponse.IdToken,
                TokenType = _client.Authorization.AccessTokenResponse.TokenType,
                IssuedAt = _client.Authorization.Received.Value.UtcTimestamp()
            };
        }
    }

    public void ConfigureNetwork(RSA publicKey, NetworkQuality networkQuality)
    {
        // Returns silently without a key or before Initialize, so the client is never asked to
        // authorize without a configuration.
        if (publicKey == null || _codeGrantConfig == null)
            return;

        _codeGrantConfig.SignerKey = publicKey;
        // The handler is removed first, so repeated calls keep a single subscription.
        _client.AuthorizationChanged -= OnClientOnShowAuthorizationDialog;
        _client.AuthorizationChanged += OnClientOnShowAuthorizationDialog;
        _client.Authorize(networkQuality);
    }

    public void Activate(RSA publicKey, ActivationInfo activation, NetworkQuality networkQuality)
    {
        // Activation also needs the stored configuration for its invitation and activation URI
        // templates.
        if (publicKey == null || _codeGrantConfig == null || _tendukeConfiguration == null)
            return;

        _codeGrantConfig.SignerKey = publicKey;
        _client.AuthorizationChanged -= OnClientOnShowAuthorizationDialog;
        _client.AuthorizationChanged += OnClientOnShowAuthorizationDialog;
        _client.Activate(activation, networkQuality, _tendukeConfiguration);
    }

    public bool IsActivated()
    {
        return _client.IsAuthorized();
    }

    public void Initialize(TendukeConfiguration tendukeConfigurationValue)
    {
        _tendukeConfiguration = tendukeConfigurationValue;
        
        // UsePkce makes the client attach a fresh code verifier on every Authorize or Activate
        // call.
        _codeGrantConfig = new AuthorizationCodeGrantConfig()
        {
            AuthzUri =  tendukeConfigurationValue.LocalisedAuthzUri,
            TokenUri =  tendukeConfigurationValue.TokenUri,
            UserInfoUri =  tendukeConfigurationValue.UserInfoUri,
            ClientID = tendukeConfigurationValue.ClientId,
            RedirectUri = tendukeConfigurationValue.RedirectUri,
            Scope = TendukeConfiguration.Scope,
            UsePkce = true,
            
        };
        _client.OAuthConfig = _codeGrantConfig;
    }

    private void OnClientOnShowAuthorizationDialog(object sender, BrowserWindowHolder e)
    {
        _authorizationDialog = e.GetBrowserWindow();
        _authorizationDialog.Text = authentication.DisplayString;
        // TopMost puts the window above the launcher, and the Shown handler below clears it so
        // other windows can cover it again.
        _authorizationDialog.TopMost = true;
        _authorizationDialog.WindowState = System.Windows.Forms.FormWindowState.Maximized;
        _authorizationDialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        _authorizationDialog.ShowInTaskbar = true;
        _authorizationDialog.Icon = Icons.prodigi_shortcut;
        // Each call adds a new Shown handler to the window it receives.
        _authorizationDialog.Shown += (o, args) =>
            _authorizationDialog.IfNotNull(x => x.TopMost = false);
    }
}

 
public sealed partial class TendukeModule : IProdigiModule
{
    
}
