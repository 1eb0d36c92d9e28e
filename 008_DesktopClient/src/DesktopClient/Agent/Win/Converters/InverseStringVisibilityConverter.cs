/*
 * Shows an element when the bound string is null-free but empty, and collapses it when the string
 * has text. The inverse of usual string-to-visibility behaviour.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace DesktopClient.Agent.Win.Converters;

public class InverseStringVisibilityConverter : IValueConverter
{
   object IValueConverter.Convert(object value, Type targetType, object parameter, string language)
   {
      if (value is not string stringValue)
         return null;

      // Whitespace counts as text, so "  " collapses the element. A non-string value yields null.
      return string.IsNullOrEmpty(stringValue) ? Visibility.Visible : Visibility.Collapsed;
   }

   object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string language)
   {
      throw new NotImplementedException();
   }
}
