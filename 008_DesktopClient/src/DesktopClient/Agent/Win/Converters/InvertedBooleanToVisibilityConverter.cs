/*
 * Turns true into Collapsed and false into Visible, hiding an element while the bound flag is set.
 * ConvertBack throws.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace DesktopClient.Agent.Win.Converters;

public class InvertedBooleanToVisibilityConverter : IValueConverter
{
   object IValueConverter.Convert(object value, Type targetType, object parameter, string language)
   {
      // Null is passed through as null instead of throwing on the unboxing cast.
      if (value == null)
         return null;

      return (bool)value ? Visibility.Collapsed : Visibility.Visible;
   }
   object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string language)
   {
      throw new NotImplementedException();
   }
}
