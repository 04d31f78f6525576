/*
 * A WPF value converter that reports whether a FrameworkElement's content is cut off, returning
 * Visible only when the element's rendered width is less than the width it wants.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NORSAVEX.Utility
{
    /// <see cref="http://stackoverflow.com/a/7040520/2754046"/>
    public class TrimmedTextBlockVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null || value == DependencyProperty.UnsetValue) return Visibility.Collapsed;

            var element = (FrameworkElement)value;

            // Measuring with unlimited space gives the width the element would take untrimmed, so
            // a text 120 wide in a block 80 wide yields Visible.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            if(element.ActualWidth < element.DesiredSize.Width)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
