/*
 * Binding converter that returns PrimaryButtonStyle for the button id "yes" in any letter case,
 * and DefaultButtonStyle for every other id. Both styles are settable properties, usually filled
 * in from XAML, and ConvertBack throws.
 */
using DesktopClient.Agent.Win.UiWindows;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.Windows.ApplicationModel.Resources;
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace DesktopClient.Agent.Win.Converters;



public class ButtonIdToStyleConverter : IValueConverter
{
   const string _yesButtonId = "yes";

   public Style PrimaryButtonStyle { get; set; }

   public Style DefaultButtonStyle { get; set; }

   object IValueConverter.Convert(object value, Type targetType, object parameter, string language)
   {
      // Lower-casing first makes "Yes" and "YES" match too. A null value throws at ToLower instead
      // of reaching the default style.
      if (((string)value).ToLower() == _yesButtonId)
      {
         return PrimaryButtonStyle;
      }

      return DefaultButtonStyle;
   }

   object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string language)
   {
      throw new NotImplementedException();
   }
}
