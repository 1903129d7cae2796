/*
 * Looks up localized strings. The ResourceManager arrives either as the bound value or as the
 * first of several bound values, and the resource name comes from the parameter or from the second
 * value. In the designer, the name or the first value is returned unchanged so the layout can
 * still render. Because the multi-value form receives both inputs through bindings, its text is
 * recomputed whenever either one changes.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class LanguageConverter : IValueConverter, IMultiValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (DesignerProperties.GetIsInDesignMode(element: new DependencyObject())) { return parameter; }

        if (value is ResourceManager resourceManager && parameter is String identifier && !String.IsNullOrWhiteSpace(value: identifier))
        {
            // GetString without a culture looks up with the thread's current UI culture, not with
            // the language argument passed to Convert.
            return resourceManager.GetString(name: identifier);
        }
        else { return value; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        return value;
    }

    public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo language)
    {
        if (DesignerProperties.GetIsInDesignMode(element: new DependencyObject())) { return values[0]; }

        if (values[0] is ResourceManager resourceManager && values[1] is String identifier && !String.IsNullOrWhiteSpace(value: identifier))
        {
            return resourceManager.GetString(name: identifier);
        }
        else { return values[0]; }
    }

    public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo language)
    {
        return null;
    }
}
