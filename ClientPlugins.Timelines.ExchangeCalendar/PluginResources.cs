using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>The plug-in's app strings; an environment variable of the same name overrides each.</summary>
    public static class PluginResources
    {
        private static readonly Dictionary<string, string> AppStrings = new()
        {
            // A placeholder: a real Azure AD app registration's client id goes here.
            ["PublicClientId"] = "00000000-0000-0000-0000-000000000000",
            ["LandingUrl"] = "http://localhost",
            ["GraphUrl"] = "https://graph.microsoft.com/v1.0",
        };

        public static string GetAppString(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? AppStrings[name];
        }
    }
}
