namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web
{
    /// <summary>Scripts run in the embedded browser pages.</summary>
    public static partial class ScriptSources
    {
        /// <summary>Makes the sign-in page readable: large text and a clearly visible focus.</summary>
        public static string JavaScript_injectStyleJs() =>
            "(function(){var s=document.createElement('style');" +
            "s.textContent='body{font-size:150%!important}*:focus{outline:4px solid #ffbf00!important}';" +
            "document.head.appendChild(s);})();";

        /// <summary>Keeps the focused field in view when the window is resized.</summary>
        public static string JavaScript_initializeResizeListener() =>
            "window.addEventListener('resize',function(){var e=document.activeElement;if(e&&e.scrollIntoView){e.scrollIntoView({block:'center'});}});";

        /// <summary>Puts the keyboard focus on the page's first input field.</summary>
        public static string JavaScript_windowOnLoaded() =>
            "(function(){var i=document.querySelector('input:not([type=hidden])');if(i){i.focus();}})();";
    }
}
