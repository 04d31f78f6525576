/*
 * A WPF value converter that picks a text brush from a task status: black for Normal, dark orange
 * for Warming and red for Error.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using NORSAVEX.ViewModel;

namespace NORSAVEX.Utility
{
    public class StatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Black is also the result for any value that is not a TaskStatus and for any status
            // outside the three listed, so the converter never returns null.
            Brush result = Brushes.Black;

            if(value is TaskStatus status)
            {
                switch(status)
                {
                    case TaskStatus.Normal:
                        result = Brushes.Black;
                        break;
                    case TaskStatus.Warming:
                        result = Brushes.DarkOrange;
                        break;
                    case TaskStatus.Error:
                        result = Brushes.Red;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
