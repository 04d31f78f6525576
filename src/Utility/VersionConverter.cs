/*
 * A WPF value converter that shows an FWVersion or a Version as text, and the localized
 * NotApplicable string for anything else, including null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using NORSAVEX.Model;

namespace NORSAVEX.Utility
{
    public class VersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            const string naText = "NotApplicable";
            // The lookup runs on every call, even when a version is shown; if the resource is
            // missing, the result falls back to the text NotApplicable itself.
            var notApplicable = LanguageProvider.Current[naText];

            if(value is FWVersion fwVersion)
            {
                return fwVersion?.ToString() ?? notApplicable;
            }
            else if(value is Version version)
            {
                return version?.ToString() ?? notApplicable;
            }
            else
            {
                return notApplicable;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
