/*
 * Chains several converters, listed in order in XAML, into one converter. ConvertBack throws.
 */
using Microsoft.UI.Xaml.Data;

namespace DesktopClient.Agent.Win.Converters;

public class ValueConverterGroup : List<IValueConverter>, IValueConverter
{
   object IValueConverter.Convert(object value, Type targetType, object parameter, string language)
   {
      // Each converter receives the previous one's output, starting from the bound value. Example:
      // [FirstLetterCapital, UpperCase] turns "ab" into "Ab" and then "AB". An empty group returns
      // the value unchanged.
      return this.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, language));
   }
   object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string language)
   {
      throw new NotImplementedException();
   }
}
