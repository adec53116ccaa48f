/*
 * Runs an OAuth authorization-code sign-in inside a modal WebView2 window and exchanges the
 * returned code for tokens. Both entry points build the authorize URI, show the window, wait for
 * its dialog result, then parse the final page's query string and pass it to the base reader,
 * which this class extends to request the access token. Navigation handlers close the dialog with
 * OK once the redirect URI is reached, and in the activation flow add the stored email to the
 * sign-up page once. Page messages can dispose the window or send it to the stored authorize URI,
 * and the fields these handlers share are cleared in finally blocks.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Windows.Forms;
using Zaltaria.Prodigi.Launcher.Models.LMS;
using Zaltaria.Prodigi.Launcher.Models.LMS.Enum;
using Zaltaria.Prodigi.Launcher.Windows;
using Zaltaria.Prodigi.Launcher.Windows.Wrappers.Auth.WebView2;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Custom;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Enum;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Prodigi.Common.Windows.Resources.Fonts.Font_Awesome_6;
using Tenduke.Client.Authorization;
using Tenduke.Client.Config;
using Tenduke.Client.Util;

public sealed class WebViewAuthorization : Authorization<IAuthorizationCodeGrantConfig, NetworkAuthorizationArgs> {
    /// <summary>
    /// Set only for the duration of AuthorizeWithActivation; a non-null value enables the email
    /// prefill on the sign-up route.
    /// </summary>
    private ActivationInfo? _activationInfo;
    /// <summary>
    /// Authorize URI kept during the activation flow as the navigation target for login page
    /// messages.
    /// </summary>
    private Uri?            _authorizeUrl;
    /// <summary>
    /// Reset for every new window so the prefill redirect happens at most once per window.
    /// </summary>
    private bool            _emailPrefilled;

    /// <summary>
    /// Window of the run in progress, null between runs, so handlers use null checks before
    /// touching it.
    /// </summary>
    protected WebView2WinFormBrowserWindow? browserWindow;


    /// <summary>
    /// Holds the code from the redirect only while the token request runs.
    /// </summary>
    protected string? AuthorizationCode {
        get;
        set;
    }


    /// <summary>
    /// Raised for each new window after its handlers are attached and before it is shown.
    /// </summary>
    public event EventHandler<BrowserWindowHolder>? WindowCreated;


    /// <summary>
    /// Returns the base reader's result, or an empty string when the dialog ends with anything but
    /// OK.
    /// </summary>
    public override string AuthorizeSync(NetworkAuthorizationArgs args) {
        string resultAuthorizationResponse = string.Empty;

        OnStarted();

        Uri authorizeUri = BuildAuthorizationUri(args);

        browserWindow = CreateBrowserWindow(authorizeUri, args.GetNetworkQuality());

        OnBeforeAuthorization(args, authorizeUri);
        try {
            // Blocks until OnRedirectUriDelegate sets OK and closes the window, or the window is
            // closed another way.
            DialogResult dialogResult = browserWindow.ShowDialog();

            var isCancelled = dialogResult != DialogResult.OK;

            if (isCancelled) {
                OnCancelled(args, authorizeUri);
            }
            else {
                // The redirect's own query parameters are removed, so only those the provider
                // added remain.
                var queryParams = ParseQueryString(browserWindow.GetCurrentUri());

                OnAfterAuthorization(args, authorizeUri, queryParams);

                resultAuthorizationResponse = ReadAuthorizationResponse(args, queryParams);
            }
        }
        finally {
            // The window is disposed and cleared after each run, even when the token exchange
            // throws, so later navigation and message handlers see null and do nothing. A page
            // message may have disposed and cleared it already.
            browserWindow?.Dispose();
            browserWindow = null;
        }

        return resultAuthorizationResponse;
    }


    public string AuthorizeWithActivation(NetworkAuthorizationArgs args, ActivationInfo activationInfo) {
        _activationInfo = activationInfo;

        var resultAuthorizationResponse = string.Empty;

        _authorizeUrl = BuildAuthorizationUri(args);

        // A SignIn activation opens the invitation page, any other type opens the activation page;
        // the authorize URI is not loaded here but kept for later page messages.
        Uri authorizationUrl = _activationInfo.AccountActivationType == AccountActivationType.SignIn ? new Uri(args.GetInvitationUri()) : new Uri(args.GetActivationUri());
        browserWindow        = CreateBrowserWindow(authorizationUrl, args.GetNetworkQuality());

        try {
            DialogResult dialogResult = browserWindow.ShowDialog();

            var isCancelled = dialogResult != DialogResult.OK;

            if (isCancelled) {
                OnCancelled(args, _authorizeUrl);
            }
            else {
                var queryParams = ParseQueryString(browserWindow.GetCurrentUri());

                OnAfterAuthorization(args, _authorizeUrl, queryParams);

                resultAuthorizationResponse = ReadAuthorizationResponse(args, queryParams);
            }
        }
        finally {
            browserWindow?.Dispose();
            browserWindow = null;
            // A later plain sign-in neither prefills the email nor loads this authorize URI.
            _activationInfo = null;
            _authorizeUrl   = null;
        }

        return resultAuthorizationResponse;
    }


    protected WebView2WinFormBrowserWindow CreateBrowserWindow(Uri authorizeUri, NetworkQuality networkQuality) {
        WebViewConfiguration configuration = new () {
            ClearCookies           = true,
            DisableDefaultContextMenu = true,
            DefaultBackgroundColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(120, 120, 120)),
            NetworkQuality         = networkQuality
        };

        // Without this reset, a second activation run would skip the prefill because the flag
        // stayed true.
        _emailPrefilled = false;
        var browser = new WebView2WinFormBrowserWindow(authorizeUri, configuration);
        browser.GetWebView().NavigationStarting += BrowserWindowOnNavigationStarting;
        browser.GetWebView().NavigationCompleted += BrowserWindowOnNavigationCompleted;
        browser.GetWebView().WebMessageReceived += BrowserWindowOnWebMessageReceived;
        WindowCreated?.Invoke(this, new BrowserWindowHolder(browser));

        return browser;
    }


    /// <summary>
    /// The base reader runs first; the token exchange happens only when a code parameter is
    /// present, otherwise the base result is returned as is.
    /// </summary>
    protected override string ReadAuthorizationResponse(NetworkAuthorizationArgs args, NameValueCollection queryParams) {
        AuthorizationCode = queryParams[FormParameter.Code];

        string resultAuthorizationResponse = base.ReadAuthorizationResponse(args, queryParams);

        if (AuthorizationCode != null) {
            try {
                RequestAccessTokenWithAuthorizationCode(args);
            }
            finally {
                // Cleared even when the exchange throws, so no code outlives its request.
                AuthorizationCode = null;
            }
        }

        return resultAuthorizationResponse;
    }


    private void BrowserWindowOnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e) {
        // The prefill applies only in the activation flow, only once per window, and only to URLs
        // containing the sign-up route template.
        if (_activationInfo != null &&
            _emailPrefilled == false    &&
            e.Uri.Contains(Localization.Auth0_SignUp_RouteTemplate)
           )
            browserWindow.IfNotNull(window => AddEmailAndNavigate(window, e));

        // A prefix match, so any path or query after the redirect URI still counts as reaching it.
        if (e.Uri.StartsWith(OAuthConfig.RedirectUri)) browserWindow.IfNotNull(OnRedirectUriDelegate);
    }

    /// <summary>
    /// The three scripts run after each successful navigation, one after another, because each call
    /// is awaited before the next.
    /// </summary>
    private async void BrowserWindowOnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e) {
        if (e.IsSuccess && browserWindow?.GetWebView() is {} webView) {
            await webView.CoreWebView2.ExecuteScriptAsync(ScriptSources.JavaScript_injectStyleJs());
            await webView.CoreWebView2.ExecuteScriptAsync(ScriptSources.JavaScript_initializeResizeListener());
            await webView.CoreWebView2.ExecuteScriptAsync(ScriptSources.JavaScript_windowOnLoaded());
        }
    }

    private void BrowserWindowOnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs args) {
        WebMessage msg = JsonConvert.DeserializeObject<WebMessage>(args.WebMessageAsJson);

        switch (msg) {
            case WebMessage.AccountCreated:
            case WebMessage.GoToSignInPage:
            case WebMessage.SendPasswordResetLink:
                // The main window is brought to the top before this dialog is disposed.
                ProdigiFocusDispatcher.MainWindow.IfNotNull(SetTopmost);
                browserWindow?.Dispose();
                browserWindow = null;
                break;
            case WebMessage.LoginWithEmailAndPassword:
            case WebMessage.LogWithProvider:
            {
                // This is null outside AuthorizeWithActivation, and the message is then ignored.
                string? authorizeUrlAsString = _authorizeUrl?.ToString();

                if (authorizeUrlAsString is not null) {
                    browserWindow?.GetWebView().CoreWebView2.Navigate(authorizeUrlAsString);
                }

                break;
            }
        }
    }

    private void AddEmailAndNavigate(WebView2WinFormBrowserWindow webView2WinFormBrowserWindow, CoreWebView2NavigationStartingEventArgs navigationArgs) {
        // For a sign-up URL with query a=1, the new URL keeps a=1 and adds the email-prefilled key
        // with the stored email.
        NameValueCollection query = HttpUtility.ParseQueryString(new Uri(navigationArgs.Uri).Query);
        query.Add(JsonProperty.EmailPrefilled, _activationInfo!.Email);
        var uriBuilder = new UriBuilder(navigationArgs.Uri) {Query = query.ToString()!};
        // Cancelling the original navigation and starting a new one means the page loads only with
        // the email added.
        navigationArgs.Cancel = true;
        webView2WinFormBrowserWindow.GetWebView().CoreWebView2.Navigate(uriBuilder.ToString());
        // The new navigation matches the sign-up route again, and this flag stops it being
        // rewritten a second time.
        _emailPrefilled = true;
    }

    private static void OnRedirectUriDelegate(WebView2WinFormBrowserWindow window) {
        window.DialogResult = DialogResult.OK;
        window.Close();
    }

    private static void SetTopmost(Avalonia.Controls.Window window) {
        window.Topmost = true;
    }

    /// <summary>
    /// If the redirect URI carries x=1 and the final URL has x=1 and code=abc, the result holds
    /// only code=abc.
    /// </summary>
    private NameValueCollection ParseQueryString(string uri) {
        NameValueCollection queryParams             = HttpUtility.ParseQueryString(new Uri(uri).Query);
        NameValueCollection redirectUriQueryParams = HttpUtility.ParseQueryString(new Uri(OAuthConfig.RedirectUri).Query);

        foreach (string redirectUriQueryParam in redirectUriQueryParams.AllKeys) {
            queryParams.Remove(redirectUriQueryParam);
        }

        return queryParams;
    }

    private void RequestAccessTokenWithAuthorizationCode(AuthorizationCodeGrantArgs args) {
        // Sends the stored code together with the code verifier from the args, then hands the
        // result and the configured signer key to the base reader.
        var result = OAuthUtil.RequestAccessToken(AuthorizationCode, OAuthConfig, args.CodeVerifier);
        ReadAccessTokenResponse(result, OAuthConfig.SignerKey);
    }

    private Uri BuildAuthorizationUri(AuthorizationCodeGrantArgs args) => AuthorizationUri.BuildAuthorizationUri(OAuthConfig, OAuthUtil.RESPONSE_TYPE_CODE, args);
}
