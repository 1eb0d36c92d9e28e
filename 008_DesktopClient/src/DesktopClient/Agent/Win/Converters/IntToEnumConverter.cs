/*
 * Converts a bound value into a member of the enum type set in the Type property, using
 * Enum.ToObject. ConvertBack throws.
 */
using DesktopClient.Agent.Win.UiWindows;
using Microsoft.UI.Xaml.Data;

namespace DesktopClient.Agent.Win.Converters;

public class IntToEnumConverter : IValueConverter
{
   public Type Type { get; set; }

   object IValueConverter.Convert(object value, Type targetType, object parameter, string language)
   {
      // An int always passes this check, even when it names no defined member. Example: 99 yields
      // an enum value of 99. A non-int is rejected only when it is also not defined.
      if (value is not int && Enum.IsDefined(Type, value) == false)
         return null;

      return Enum.ToObject(Type, value);
   }

   object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string language)
   {
      throw new NotImplementedException();
   }
}
