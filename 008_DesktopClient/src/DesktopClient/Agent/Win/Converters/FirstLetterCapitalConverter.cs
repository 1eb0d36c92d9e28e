/*
 * Upper-cases only the first character of a string value and leaves the rest unchanged.
 * Non-strings become null, and ConvertBack throws.
 */
using Microsoft.UI.Xaml.Data;

namespace DesktopClient.Agent.Win.Converters;

public class FirstLetterCapitalConverter : IValueConverter
{
   object IValueConverter.Convert(object value, Type targetType, object parameter, string language)
   {
      if (value is not string text)
         return null;

      if (text.Length == 0)
         return text;

      // Example: "hello world" becomes "Hello world". A one-character string works because
      // text[1..] is empty.
      return char.ToUpper(text[0]) + text[1..];
   }

   object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string language)
   {
      throw new NotImplementedException();
   }
}
