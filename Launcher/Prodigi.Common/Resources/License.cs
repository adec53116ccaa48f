using Zaltaria.Prodigi.ProdigiCommon.Models.Web;

namespace Zaltaria.Resources
{
    /// <summary>
    /// The licence agreement page (a placeholder text): the checkbox the scripts focus and listen
    /// to.
    /// </summary>
    public static class License
    {
        public static string Prodigi_EULA => @"<!DOCTYPE html>
<html lang=""en"">
<head>
<meta charset=""utf-8"">
<title>End-user licence agreement</title>
<style>
body { font-family: sans-serif; font-size: 1.5em; margin: 2em; }
#text { max-height: 70vh; overflow-y: auto; }
</style>
</head>
<body>
<div id=""text"">
<h1>End-user licence agreement</h1>
<p>Version 1.0</p>
<p>Placeholder for the licence text.</p>
</div>
<p>
<input type=""checkbox"" id=""" + ScriptSources.LicenseCheckBoxId + @""">
<label for=""" + ScriptSources.LicenseCheckBoxId + @""">I have read and accept the licence agreement</label>
</p>
</body>
</html>";
    }
}
