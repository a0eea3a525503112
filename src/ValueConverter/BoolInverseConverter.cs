/*
 * Inverts a boolean in both directions for WPF bindings, through one shared static instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace HWiNFO_Monitor.ValueConverter
{
    public class BoolInverseConverter : IValueConverter
    {
        // 创建静态实例
        public static BoolInverseConverter Instance { get; } = new BoolInverseConverter();

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as false and gives true here, while ConvertBack
            // gives false for a non-bool value.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return value is bool b && !b;
        }
    }
}
