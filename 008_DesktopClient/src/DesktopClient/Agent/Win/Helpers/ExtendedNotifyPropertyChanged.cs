/*
 * Base class for bindable objects. SetField stores a new value and raises PropertyChanged only
 * when the value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DesktopClient.Agent.Win.Helpers;

internal abstract class ExtendedNotifyPropertyChanged : INotifyPropertyChanged
{
   public event PropertyChangedEventHandler? PropertyChanged;

   protected void OnPropertyChanged(string propertyName)
   {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
   }

   /// <summary>
   /// Returns false and raises nothing for an equal value. CallerMemberName supplies the calling
   /// property's name, so setters need not pass it.
   /// </summary>
   protected bool SetField<T>(ref T? field, T? value, [CallerMemberName] string propertyName = "")
   {
      if (EqualityComparer<T?>.Default.Equals(field, value))
      {
         return false;
      }

      field = value;
      OnPropertyChanged(propertyName);

      return true;
   }

   private string? name = null;
   /// <summary>
   /// Shows the intended pattern: a backing field set through SetField.
   /// </summary>
   public string? Name { get => name; set => SetField(ref name, value); }
}
