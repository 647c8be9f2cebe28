/*
 * A WPF multi-value converter that ignores every input and always returns a new, empty Rectangle
 * shape; ConvertBack is not supported and throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using NLog;
using DraveRo;

namespace DraveRo
{
   public class RectConvertor : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return new Rectangle();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
