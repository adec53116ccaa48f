namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web
{
    /// <summary>
    /// Scripts run in the program's web pages; they talk back by posting WebMessage names.
    /// </summary>
    public static partial class ScriptSources
    {
        /// <summary>The id of the licence page's acceptance checkbox.</summary>
        public const string LicenseCheckBoxId = "license-accept";

        /// <summary>
        /// Checking the box enables the accept button; Tab and Shift+Tab leave the page towards the
        /// native buttons; the page taking focus is reported.
        /// </summary>
        public static string LicenseFuncRegisterEvents() => @"(function () {
    var post = function (message) { window.chrome.webview.postMessage(message); };
    var checkBox = document.getElementById('" + LicenseCheckBoxId + @"');
    checkBox.addEventListener('change', function () {
        if (checkBox.checked) { post('EnableAccept'); }
    });
    document.addEventListener('keydown', function (e) {
        if (e.key !== 'Tab') { return; }
        e.preventDefault();
        post(e.shiftKey ? 'FocusPrevious' : 'FocusNext');
    });
    window.addEventListener('focus', function () { post('FocusWebView'); });
})();";

        /// <summary>Only the checkbox takes keyboard focus: links and other controls are skipped.</summary>
        public static string LicenseFuncAdjustCheckBoxFocusability() => @"(function () {
    document.querySelectorAll('a, button, input, select, textarea, [tabindex]').forEach(function (element) {
        element.setAttribute('tabindex', '-1');
    });
    document.getElementById('" + LicenseCheckBoxId + @"').setAttribute('tabindex', '0');
})();";

        /// <summary>Puts the focus on the acceptance checkbox.</summary>
        public static string LicenseFuncFocusAccept() => @"document.getElementById('" + LicenseCheckBoxId + @"').focus();";
    }
}
