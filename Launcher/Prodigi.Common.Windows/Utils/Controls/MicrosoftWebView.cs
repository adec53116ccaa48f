/*
 * Hosts a WebView2 WinForms control inside an Avalonia window and serves one fixed HTML string as
 * the page at the given address. CreateNativeControl builds the control only for a Win32 parent,
 * forwards its navigation and web-message events as this control's events, and starts
 * InitializeAsync without waiting. InitializeAsync starts the browser, answers document requests
 * to the address's host with the HTML, and then navigates there. Focus moves into the browser on
 * OnGotFocus and back to the window through RemoveFocus.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Controls;

namespace Zaltaria.Prodigi.Common.Windows.Utils.Controls
{
    /// <summary>
    /// Shows an HTML page in the WebView2 browser (its WinForms control), served under the given
    /// address. The browser needs a Win32 window and the WebView2 runtime: without them the page
    /// stays empty.
    /// </summary>
    public sealed class MicrosoftWebView : NativeControlHostWithOverlay
    {
        private const string Win32Handle = "HWND";

        private readonly Uri _source;
        private readonly string _html;

        public MicrosoftWebView(Uri source, string html)
        {
            _source = source;
            _html = html;
        }

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? OnNavigationCompleted;

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? OnWebMessageReceived;

        /// <summary>Gives the keyboard focus back from the browser to the window.</summary>
        public void RemoveFocus()
        {
            IPlatformHandle? window = TopLevel.GetTopLevel(this)?.TryGetPlatformHandle();
            // Only a Win32 window handle is passed to SetFocus; on other platforms focus stays
            // where it is.
            if (window?.HandleDescriptor == Win32Handle)
            {
                SetFocus(window.Handle);
            }
        }

        protected override void OnGotFocus(Avalonia.Input.GotFocusEventArgs e)
        {
            base.OnGotFocus(e);
            (NativeControl as WebView2)?.Focus();
        }

        protected override IPlatformHandle? CreateNativeControl(IPlatformHandle parent)
        {
            if (parent.HandleDescriptor != Win32Handle)
            {
                NLogger.Warn($"The web view needs a Win32 window, not {parent.HandleDescriptor}: the page stays empty", category: ApplicationLogCategories.View);
                return null;
            }

            var webView = new WebView2();
            // Both events are re-raised with this control as the sender, so subscribers never see
            // the WinForms control.
            webView.NavigationCompleted += (_, e) => OnNavigationCompleted?.Invoke(this, e);
            webView.WebMessageReceived += (_, e) => OnWebMessageReceived?.Invoke(this, e);
            NativeControl = webView;
            // Not awaited, so the handle is returned at once and the browser starts afterwards.
            // Failures are caught and logged inside InitializeAsync.
            _ = InitializeAsync(webView);
            return new PlatformHandle(webView.Handle, Win32Handle);
        }

        /// <summary>Starts the browser and serves the page for every document request to the address's host.</summary>
        private async Task InitializeAsync(WebView2 webView)
        {
            try
            {
                await webView.EnsureCoreWebView2Async();
                CoreWebView2 core = webView.CoreWebView2;
                // GetLeftPart(Authority) keeps the scheme, host and port and drops the path, so
                // every document under that host matches. Subresources such as scripts or images
                // are not intercepted.
                core.AddWebResourceRequestedFilter(_source.GetLeftPart(UriPartial.Authority) + "/*", CoreWebView2WebResourceContext.Document);
                // Every matching request gets the same _html as a new UTF-8 stream with status
                // 200, so the page at _source comes from memory.
                core.WebResourceRequested += (_, e) => e.Response = core.Environment.CreateWebResourceResponse(
                    new MemoryStream(Encoding.UTF8.GetBytes(_html)), 200, "OK", "Content-Type: text/html; charset=utf-8");
                core.Navigate(_source.ToString());
            }
            catch (Exception ex)
            {
                NLogger.Warn("The WebView2 browser could not start: the page stays empty", ex, ApplicationLogCategories.View);
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);
    }
}
