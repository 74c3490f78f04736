namespace Plugins.CustomTitle {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager Manager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringLookup.Lookup(34321), typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to //DOCUMENT PARTS TO REMOVE PER PROCESS
        ///
        ///{
        ///  &quot;Processes&quot;: [
        ///    //Working Example:
        ///    //{
        ///    //  &quot;Conditions&quot;: [
        ///    //    {
        ///    //      &quot;ProcessMatches&quot;: &quot;msedge&quot;
        ///    //    }
        ///    //  ],
        ///    //  &quot;DocumentParts&quot;: [
        ///    //    {
        ///    //      &quot;PartsToRemoveRegex&quot;: &quot;- (Personal|Work).*Microsoft Edge|- Private\\s*\\d*$|- InPrivate|\\([^)]*\\) (?=-) |- .* - Visual Studio$|- Autos$|- .* - Microsoft Visual Studio$|- Azure DevOps$|- Microsoft Outlook$|^Sending a voice call$|Authentication Required - .* - Microsoft Edge&quot;
        ///    //    }
        ///    //  ]
        ///    //}
        ///
        ///    //CHANGES BELOW THIS LINE:
        ///
        ///    /* Everything on Windows:
        ///    {
        ///      &quot;ProcessMatches&quot;: &quot;(?s).*&quot;,
        ///      &quot;DocumentParts&quot;: [
        ///        {
        ///          &quot;PartsToRemoveRegex&quot;: &quot;Microsoft Edge&quot;
        ///       [rest of string was truncated]&quot;;.
        /// </summary>
        internal static string DefaultRules {
            get {
                return Manager.GetString(StringLookup.Lookup(34573), resourceCulture);
            }
        }
    }
}
