/*
 * Maps a DialogType to an icon glyph string, and maps a glyph string back to a DialogType. The
 * warning and information constants hold the same string. Because of that, ConvertBack returns
 * Warning for that glyph and never Information.
 */
using DesktopClient.Agent.Win.UiWindows;
using Microsoft.UI.Xaml.Data;

namespace DesktopClient.Agent.Win.Converters;

public class DialogTypeToStringIconConverter : IValueConverter
{
   private const string _ErrorIconString = "\uEB90"; // error32
   private const string _WarningIconString = "\uf167"; // warning32
   private const string _InformationIconString = "\uf167"; //info32

   object IValueConverter.Convert(object value, Type targetType, object parameter, string language)
   {
      switch ((DialogType)value)
      {
         case DialogType.Warning:
            return _WarningIconString;
         case DialogType.Error:
            return _ErrorIconString;
         // Information, and any other DialogType value, gets the information glyph.
         default:
            return _InformationIconString;
      }
      ;
   }

   object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string language)
   {
      if ((string)value == _WarningIconString)
      {
         return DialogType.Warning;
      }
      else if ((string)value == _ErrorIconString)
      {
         return DialogType.Error;
      }
      // Any string other than the two checked glyphs, including null, converts back to
      // Information.
      return DialogType.Information;
   }
}
