/*
 * Upper-cases a string value with the current culture's rules. Non-strings become null, and
 * ConvertBack throws.
 */
using Microsoft.UI.Xaml.Data;

namespace DesktopClient.Agent.Win.Converters;

public class UpperCaseConverter : IValueConverter
{
   object IValueConverter.Convert(object value, Type targetType, object parameter, string language)
   {
      if (value is not string text)
         return null;

      return text.ToUpper();
   }
   object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string language)
   {
      throw new NotImplementedException();
   }
}
