/*
 * A WPF value converter that turns a firmware count into a minimum height: a header plus one row
 * per firmware and one extra row, or a fixed default when there is no firmware, and then a
 * constant 310 added on top.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NORSAVEX.Utility
{
    public class FirmwareCountToMinHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is int count)
            {
                const double defHeight = 250;
                const int headerHeight = 35;
                const int panelHeight = 26;

                // For 3 firmware this gives (3 + 1) × 26 + 35 = 139, returned as 449; a count of 0
                // or less gives 250 + 310 = 560.
                double minHeight = (count > 0 ? (count + 1) * panelHeight + headerHeight : defHeight);

                return minHeight + 310;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
