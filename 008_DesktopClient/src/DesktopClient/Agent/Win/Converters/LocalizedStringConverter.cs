/*
 * Looks up the bound string as a key in the static TranslationProvider. That provider must be
 * assigned before any binding converts.
 */
using DesktopClient.Shared.Providers;
using Microsoft.UI.Xaml.Data;

namespace DesktopClient.Agent.Win.Converters;

public class LocalizedStringConverter : IValueConverter
{
   public static ITranslationProvider TranslationProvider { get; set; }

   object IValueConverter.Convert(object value, Type targetType, object parameter, string language)
   {
      // Any failure returns null instead of propagating, so a missing translation or provider
      // leaves the target empty. The failure can be an unset provider, a non-string value, or an
      // exception from GetTranslation.
      try
      {
         return TranslationProvider.GetTranslation(
            (string)value);
      }
      catch
      {
         return null;
      }
   }

   object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string language)
   {
      throw new NotImplementedException();
   }
}
