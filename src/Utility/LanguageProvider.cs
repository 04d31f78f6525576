/*
 * Looks up localized strings by key in the running WPF application's resources, and falls back to
 * the key itself when the lookup fails, throws or returns no string.
 */
using System;
using System.Resources;
using System.Windows;

namespace NORSAVEX.Utility
{
    public class LanguageProvider
    {
        private readonly Type _excludedType = typeof(LanguageProvider);
        private LanguageProvider()
        {
        }
        public string this[string key]
        {
            get
            {
                try
                {
                    // FindResource throws when the key is missing, so an unknown key ends in the
                    // catch, is logged and is returned as it is.
                    object result = Application.Current.FindResource(key);
                    return (string)result ?? key;
                }
                catch(Exception ex)
                {
                    LoggerHost.Current.Logger.Error("fail to find a resource. Key: " + key + ".", ex);
                    return key;
                }
            }
        }
        public static LanguageProvider Current
        {
            get;
        } = new LanguageProvider();
    }
}
