/*
 * Maps a bool binding to a WPF cursor: true gives the wait cursor, and false or any non-bool gives
 * null. ConvertBack reports whether a cursor is the wait cursor. ProvideValue hands out one shared
 * static instance, so XAML can use the converter as a markup extension without declaring a
 * resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

[ValueConversion(typeof(bool), typeof(Cursors))]
public sealed class BoolToCursorConverter : MarkupExtension, IValueConverter
{
    public BoolToCursorConverter()
    {

    }

    private static BoolToCursorConverter _converter = new BoolToCursorConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool)
        {
            if ((bool)value == true)
            {
                return Cursors.Wait;
            }
            else
            {
                return null;
            }
        }

        return null;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Cursor)
        {
            if (value == Cursors.Wait)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // Non-cursor values give null rather than false.
        return null;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return _converter;
    }
}
