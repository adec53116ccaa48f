/// <summary>
/// Gives typed access to localized strings held in this assembly's resources. GetResourceManager
/// creates the ResourceManager on its first call, using a base name from StringTable, and keeps it
/// for both string getters. Culture set through SetCulture applies to every later lookup.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class StringResources {
    
    private static global::System.Resources.ResourceManager resourceManager;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal StringResources() {
    }
    
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if ((resourceManager == null)) {
            resourceManager = new global::System.Resources.ResourceManager(StringTable.Lookup(-2133428378), typeof(StringResources).Assembly);
        }
        return resourceManager;
    }
    
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }
    
    /// <summary>
    /// The field is static, so the culture set here is shared by all callers, and null means the
    /// current UI culture.
    /// </summary>
    internal static void SetCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    internal static string GetLocalizedText() {
        // GetString returns null if the key is absent from every resource in the culture fallback
        // chain.
        return GetResourceManager().GetString(StringTable.Lookup(-2133428428), resourceCulture);
    }
    
    internal static string GetLocalizedMessage() {
        return GetResourceManager().GetString(StringTable.Lookup(-2133428272), resourceCulture);
    }
}
