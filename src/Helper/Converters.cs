using System;
using SeldaLor.Models;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Data;

namespace SeldaLor.Helper
{
    /// <summary>
    /// true is Visible; with the parameter "R", true is Collapsed.
    /// </summary>
    internal sealed class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return (value is true) != ("R".Equals(parameter)) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return (value is Visibility.Visible) != ("R".Equals(parameter));
        }
    }

    /// <summary>
    /// Between a bool and a CheckBox's bool?; an undecided box is false.
    /// </summary>
    internal sealed class NullableBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return (bool?)(value is true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value is true;
        }
    }

    /// <summary>
    /// A ComboBox's SelectedItem is an object; back from it, anything but a T is null.
    /// </summary>
    internal abstract class ComboBoxItemConverter<T> : IValueConverter where T : class
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value as T;
        }
    }

    internal sealed class UiLanguageItemToComboBoxItemConverter : ComboBoxItemConverter<UiLanguageItem>
    {
    }

    internal sealed class ComboUserToComboBoxItemConverter : ComboBoxItemConverter<ComboUser>
    {
    }

    internal sealed class CountryCodeToComboBoxItemConverter : ComboBoxItemConverter<CountryCode>
    {
    }
}
