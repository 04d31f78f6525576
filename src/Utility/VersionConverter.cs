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
            // Localised "NotApplicable" text, or the key itself if missing.
            var naOriRes = LanguageProvider.Current[naText];

            if(value is FWVersion version)
            {
                // Pattern matching already excludes null, so the null fallbacks here never apply.
                return version?.ToString() ?? naOriRes;
            }
            else if(value is Version version1)
            {
                return version1?.ToString() ?? naOriRes;
            }
            else
            {
                return naOriRes;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
