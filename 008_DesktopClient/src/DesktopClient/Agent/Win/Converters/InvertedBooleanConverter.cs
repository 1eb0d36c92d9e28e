/*
 * Negates a boolean in both directions, so a two-way binding round-trips. A null or non-boolean
 * value throws on the cast.
 */
using Microsoft.UI.Xaml.Data;

namespace DesktopClient.Agent.Win.Converters;

public class InvertedBooleanConverter : IValueConverter
{
   object IValueConverter.Convert(object value, Type targetType, object parameter, string language)
   {
      return !(bool)value;
   }
   object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string language)
   {
      return !(bool)value;
   }
}
