/*
 * Runs the Tenduke authorization or activation flow in a web view and forwards each browser window
 * the flow creates as an AuthorizationChanged event. Both entry points build a fresh authorization
 * object through CreateAuthorization, which requires OAuthConfig. They then prepare network
 * arguments, add a PKCE verifier when configured, run the flow, and only then store the result.
 */
using System;
using Zaltaria.Prodigi.Launcher.Models.LMS;
using Zaltaria.Prodigi.Launcher.Windows;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Tenduke.Client.Config;
using Tenduke.Client.WinBase;

public sealed class TendukeWinClient : BaseWinClient<IAuthorizationCodeGrantConfig>
{
    public event EventHandler<BrowserWindowHolder> AuthorizationChanged;

    public void Authorize(NetworkQuality networkQuality)
    { 
        var authorization = CreateAuthorization();
        var args = new NetworkAuthorizationArgs();
        args.SetNetworkQuality(networkQuality);
        
        if (OAuthConfig.UsePkce)
        {
            // A new verifier is generated on each attempt, so no two flows share one.
            args.CodeVerifier = args.WithNewCodeVerifier().CodeVerifier;
        }
        
        authorization.AuthorizeSync(args);
        // Assigned only after the flow returns; if it throws, the earlier Authorization is kept.
        Authorization = authorization;
    }

    public void Activate(ActivationInfo activation, NetworkQuality networkQuality, TendukeConfiguration tendukeConfig)
    {
        var authorization = CreateAuthorization();
        var args = new NetworkAuthorizationArgs();
        args.SetNetworkQuality(networkQuality);

        // Templates take the activation code as {0} and the email as {1}; for example
        // "...?c={0}&e={1}" with code X and email Y gives "...?c=X&e=Y".
        args.SetInvitationUri(string.Format(tendukeConfig.InvitationUri, activation.ActivationCode, activation.Email));
        args.SetActivationUri(string.Format(tendukeConfig.ActivationUri,activation.ActivationCode, activation.Email));

        if (OAuthConfig.UsePkce)
        {
            args.CodeVerifier = args.WithNewCodeVerifier().CodeVerifier;
        }
        
        authorization.AuthorizeWithActivation(args, activation);
        Authorization = authorization;
    }

    protected WebViewAuthorization CreateAuthorization()
    {
        if (OAuthConfig == null)
        {
            throw new InvalidOperationException("OAuth Client Configuration is needed");
        }

        var authorization = new WebViewAuthorization
        {
            OAuthConfig = OAuthConfig
        };
        // Each new authorization object relays its window through this client's single event.
        authorization.WindowCreated += ClientOnOnShowAuthorizationDialog;
        return authorization;
    }

    private void ClientOnOnShowAuthorizationDialog(object sender, BrowserWindowHolder e)
    {
        AuthorizationChanged?.Invoke(this, e);
    }
}
