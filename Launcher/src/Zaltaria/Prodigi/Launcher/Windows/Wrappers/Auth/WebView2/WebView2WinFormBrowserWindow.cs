/*
 * Windows Forms window that hosts a WebView2 browser above a bottom banner, which is shown only
 * for poor network quality. The constructor builds the controls, sizes them once, and applies the
 * start address and background colour. Settings from WebViewConfiguration take effect only after
 * CoreWebView2 initialization succeeds. Navigation-starting and web-message events from the
 * browser are re-raised as this form's own events. Before navigation is relayed, the target URL is
 * stored so that GetCurrentUri returns it.
 */
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zaltaria.Prodigi.Launcher.Windows.Wrappers.Auth.WebView2;

public sealed class WebView2WinFormBrowserWindow : Form
{
    private readonly WebViewConfiguration? _webViewConfiguration;
    /// <summary>
    /// Stays empty until the first navigation starts or SetCurrentUri is called.
    /// </summary>
    private string _currentUrl = string.Empty;
    private IContainer? components;
    private Microsoft.Web.WebView2.WinForms.WebView2 webView2;
    private Label statusLabel;
    private Panel statusPanel;

    public WebView2WinFormBrowserWindow(Uri uri, WebViewConfiguration? webViewConfiguration)
    {
        InitializeComponent();
        Resize += WebView2WinFormBrowserWindow_Resize;
        // Called directly so the banner and its font are sized before the first real Resize event.
        WebView2WinFormBrowserWindow_Resize(null, new EventArgs());

        _webViewConfiguration = webViewConfiguration;

        webView2.Source = uri;
        // One value sets both the browser's and the form's background. A colour string such as
        // "#1E1E1E" is parsed as HTML; a null configuration or a blank value gives white.
        webView2.DefaultBackgroundColor = BackColor = !string.IsNullOrWhiteSpace(_webViewConfiguration?.DefaultBackgroundColor)
            ? ColorTranslator.FromHtml(_webViewConfiguration!.DefaultBackgroundColor)
            : Color.White;

        webView2.NavigationStarting += WebView2_NavigationStarting;
        webView2.CoreWebView2InitializationCompleted += (_, e) => WebView2_CoreWebView2InitializationCompleted(e);
        // The no-connection banner only shows when the configured network quality is Poor.
        statusPanel.Visible = webViewConfiguration?.NetworkQuality == NetworkQuality.Poor;
    }

    public string GetCurrentUri() => _currentUrl;

    public void SetCurrentUri(string currentUrl)
    {
        _currentUrl = currentUrl;
    }

    public Microsoft.Web.WebView2.WinForms.WebView2 GetWebView()
    {
        return webView2;
    }

    private void WebView2WinFormBrowserWindow_Resize(object? sender, EventArgs e)
    {
        ResizeControls();
    }

    private void ResizeControls()
    {
        int h, w;

        // The banner takes 10% of the client height. Font size is the smaller of width/10 and
        // height/2, with a floor of 12 px. For 800x450: h=45, min(80, 22)=22 px. For 300x100:
        // h=10, min(30, 5)=5, which is raised to 12.
        statusPanel.Height = h = (int)(ClientSize.Height * 0.1);
        statusPanel.Width = w = ClientSize.Width;

        var fontSize = Math.Min(w / 10, h / 2);
        fontSize = Math.Max(fontSize, 12);
        // The label's previous font is disposed unless it is the form's own, which it inherits at first.
        Font? previousFont = statusLabel.Font == Font ? null : statusLabel.Font;
        statusLabel.Font = new Font("Segoe UI", fontSize, FontStyle.Bold, GraphicsUnit.Pixel);
        previousFont?.Dispose();
    }

    private void WebView2_CoreWebView2InitializationCompleted(CoreWebView2InitializationCompletedEventArgs coreWebView2InitializationCompletedEventArgs)
    {
        if (coreWebView2InitializationCompletedEventArgs.IsSuccess)
        {
            webView2.CoreWebView2.WebMessageReceived += WebView2_WebMessageReceived;
            // With no configuration, !null is null and ?? gives false, so menus are off. Only an
            // explicit false for DisableDefaultContextMenu turns them on. The same flag also
            // controls accelerator keys below.
            webView2.CoreWebView2.Settings.AreDefaultContextMenusEnabled = !_webViewConfiguration?.DisableDefaultContextMenu ?? false;
            webView2.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = !_webViewConfiguration?.DisableDefaultContextMenu ?? false;
            if (_webViewConfiguration?.ClearCookies == true)
            {
                webView2.CoreWebView2.CookieManager.DeleteAllCookies();
            }

            // Developer tools are turned off whatever the configuration says.
            webView2.CoreWebView2.Settings.AreDevToolsEnabled = false;
        }
    }

    /// <summary>
    /// Handlers get the browser's own event args, so setting Cancel there stops the navigation.
    /// </summary>
    public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
    private void WebView2_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs coreWebView2NavigationStartingEventArgs)
    {
        NLogger.Info(msg: $"Url - {WithoutQuery(coreWebView2NavigationStartingEventArgs.Uri)}");
        // The URL is stored before subscribers run, so GetCurrentUri already returns the new
        // address inside their handlers.
        SetCurrentUri(coreWebView2NavigationStartingEventArgs.Uri);
        NavigationStarting?.Invoke(this, coreWebView2NavigationStartingEventArgs);
    }

    private static string WithoutQuery(string? uri)
    {
        // Only scheme, host and path are kept for the log, which keeps query values out of it.
        // Relative or unparseable input logs as empty.
        return Uri.TryCreate(uri, UriKind.Absolute, out var parsed) ? parsed.GetLeftPart(UriPartial.Path) : string.Empty;
    }

    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

    private void WebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        WebMessageReceived?.Invoke(this, e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        webView2 = new Microsoft.Web.WebView2.WinForms.WebView2();
        statusLabel = new Label();
        statusPanel = new Panel();
        ((ISupportInitialize)webView2).BeginInit();
        statusPanel.SuspendLayout();
        SuspendLayout();
        // 
        // webView2
        // 
        webView2.AllowExternalDrop = true;
        webView2.CreationProperties = null;
        webView2.DefaultBackgroundColor = Color.White;
        webView2.Dock = DockStyle.Fill;
        webView2.Location = new Point(0, 0);
        webView2.Name = "webView2";
        webView2.Size = new Size(800, 450);
        webView2.TabIndex = 0;
        webView2.ZoomFactor = 1D;
        // 
        // statusLabel
        // 
        statusLabel.BackColor = Color.IndianRed;
        statusLabel.Dock = DockStyle.Fill;
        statusLabel.ForeColor = Color.White;
        statusLabel.Location = new Point(0, 0);
        statusLabel.Name = "statusLabel";
        statusLabel.Size = new Size(800, 48);
        statusLabel.TabIndex = 1;
        statusLabel.Text = "You have no active internet connection!";
        statusLabel.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // statusPanel
        // 
        statusPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        statusPanel.BackColor = Color.Transparent;
        statusPanel.Controls.Add(statusLabel);
        statusPanel.Dock = DockStyle.Bottom;
        statusPanel.Location = new Point(0, 402);
        statusPanel.Name = "panel1";
        statusPanel.Size = new Size(800, 48);
        statusPanel.TabIndex = 2;
        // 
        // WebView2WinFormBrowserWindow
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(800, 450);
        Controls.Add(statusPanel);
        Controls.Add(webView2);
        Name = "WebView2WinFormBrowserWindow";
        Text = "WebView2WinFormBrowserWindow";
        ((ISupportInitialize)webView2).EndInit();
        statusPanel.ResumeLayout(false);
        ResumeLayout(false);
    }
}
