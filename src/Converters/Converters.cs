/*
 * WPF value converters that turn bools, strings and enum values into the bool or Visibility values
 * XAML bindings need. Each class stands alone and shares no state. BoolToVisibility and
 * StringToVisibility flip their result when the parameter is "Invert", in any letter case. The two
 * enum converters compare the value's ToString text with the parameter, ignoring case.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zalsarix.Launcher.Converters;

/// <summary>Inverte um bool.</summary>
public sealed class InverseBooleanConverter : IValueConverter
{
    /// <summary>
    /// Anything that is not a bool, null included, converts to false, not to true.
    /// </summary>
    public object Convert(object value, Type t, object p, CultureInfo c)
        => value is bool b ? !b : false;

    public object ConvertBack(object value, Type t, object p, CultureInfo c)
        => value is bool b ? !b : false;
}

/// <summary>true → Visible, false → Collapsed (use ConverterParameter="Invert" para reverter).</summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type t, object p, CultureInfo c)
    {
        // Null or non-bool input counts as false, so it gives Collapsed, or Visible when Invert is
        // passed.
        var b = value is bool v && v;
        if (p is string s && s.Equals("Invert", StringComparison.OrdinalIgnoreCase))
            b = !b;
        return b ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type t, object p, CultureInfo c)
        => value is Visibility.Visible;
}

/// <summary>Retorna true se o valor (string enum) bate com o parâmetro.</summary>
public sealed class EnumToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type t, object p, CultureInfo c)
        => value?.ToString() is { } s && p is string ps && s.Equals(ps, StringComparison.OrdinalIgnoreCase);

    public object ConvertBack(object value, Type t, object p, CultureInfo c)
        => value is true && p is string ps && t.IsEnum ? Enum.Parse(t, ps, true) : Binding.DoNothing;
}
/// <summary>String não vazia → Visible, vazia/nula → Collapsed (use ConverterParameter="Invert" para reverter).</summary>
public sealed class StringToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type t, object p, CultureInfo c)
    {
        // Whitespace-only text counts as empty, so "  " gives Collapsed.
        var visible = value is string s && !string.IsNullOrWhiteSpace(s);
        if (p is string str && str.Equals("Invert", StringComparison.OrdinalIgnoreCase))
            visible = !visible;
        return visible ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type t, object p, CultureInfo c)
        => Binding.DoNothing;
}

/// <summary>Retorna Visibility.Visible se o valor (string) bate com o parâmetro — para uso em Visibility binding no XAML.</summary>
public sealed class EnumToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type t, object p, CultureInfo c)
        => value?.ToString() is { } s && p is string ps && s.Equals(ps, StringComparison.OrdinalIgnoreCase)
            ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type t, object p, CultureInfo c)
        => Binding.DoNothing;
}
