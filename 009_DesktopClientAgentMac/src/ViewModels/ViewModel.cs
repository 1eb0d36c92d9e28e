/*
 * Wraps a .NET change-notifying model so that Cocoa key-value observers see its changes. The
 * constructor subscribes to the base model's changing and changed events. Each event becomes a
 * will-change or did-change notice for the same property name, followed by notices for every
 * property registered as depending on it. A null property name stands for all public properties of
 * the runtime type. Subclasses can also announce their own properties through SetValue, and
 * Dispose removes both subscriptions.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using DesktopClient.Agent.Library.ViewModels;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels;

public class ViewModel<T> : NSObject, INotifyPropertyChanged, INotifyPropertyChanging, IViewModel where T : NotifyPropertyModel
{
    /// <summary>
    /// Handlers added here are attached straight to the base model, so they receive its events with
    /// the base model as sender and never see notices raised by SetValue.
    /// </summary>
    public event PropertyChangingEventHandler? PropertyChanging
    {
        add => BaseModel.PropertyChanging += value;
        remove => BaseModel.PropertyChanging -= value;
    }

    public event PropertyChangedEventHandler? PropertyChanged
    {
        add => BaseModel.PropertyChanged += value;
        remove => BaseModel.PropertyChanged -= value;
    }

    public T BaseModel { get; }

    private readonly Dictionary<string, List<string>> _propertyDependencies = new();

    public ViewModel(T notifyPropertyModel)
    {
        BaseModel = notifyPropertyModel;
        BaseModel.PropertyChanged += OnPropertyChanged;
        BaseModel.PropertyChanging += OnPropertyChanging;
    }

    protected void RegisterPropertyDependency(string targetProperty, params string[] sourceProperties)
    {
        foreach (var sourceProperty in sourceProperties)
        {
            // Creates the list only the first time a source is seen, and the Contains check keeps
            // a target from being listed twice; for example, RegisterPropertyDependency with
            // FullName, First and Last leaves both First and Last mapped to FullName.
            _propertyDependencies.TryAdd(sourceProperty, new List<string>());

            var dependents = _propertyDependencies[sourceProperty];

            if (!dependents.Contains(targetProperty))
            {
                dependents.Add(targetProperty);
            }
        }
    }

    protected virtual void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        RaiseEvent(e.PropertyName, DidChangeValue);

        if (e.PropertyName is not null && _propertyDependencies.TryGetValue(e.PropertyName, out var dependentProperties))
        {
            // Only direct dependents are announced; a dependent of a dependent is not followed.
            dependentProperties.ForEach(property => RaiseEvent(property, DidChangeValue));
        }
    }

    protected virtual void OnPropertyChanging(object? sender, PropertyChangingEventArgs e)
    {
        RaiseEvent(e.PropertyName, WillChangeValue);

        if (e.PropertyName is not null && _propertyDependencies.TryGetValue(e.PropertyName, out var dependentProperties))
        {
            dependentProperties.ForEach(property => RaiseEvent(property, WillChangeValue));
        }
    }

    /// <summary>
    /// Each name gets a will notice and then a did notice, so observers re-read it even when no
    /// value changed.
    /// </summary>
    protected virtual void OnPropertyChangingChanged(object? sender, params string[] properties)
    {
        foreach (var property in properties)
        {
            OnPropertyChanging(sender, new (property));
            OnPropertyChanged(sender, new (property));
        }
    }

    private void RaiseEvent(string? propertyName, Action<string> callback)
    {
        if (propertyName is null)
        {
            // Covers every public property of the runtime subclass, so a null name refreshes all
            // of them.
            foreach (var property in GetType().GetProperties())
            {
                callback(property.Name);
            }

            return;
        }

        callback(propertyName);
    }

    protected new void WillChangeValue(params string[] properties)
    {
        foreach (var property in properties)
        {
            base.WillChangeValue(property);
        }
    }

    protected new void DidChangeValue(params string[] properties)
    {
        foreach (var property in properties)
        {
            base.DidChangeValue(property);
        }
    }

    /// <summary>
    /// When called from a property setter, the setter's name becomes the key, and notices go out
    /// even when the new value equals the old one.
    /// </summary>
    protected void SetValue<PropertyType>(ref PropertyType field, PropertyType value, [CallerMemberName] string? propertyName = null)
    {
        WillChangeValue(propertyName!);

        field = value;

        DidChangeValue(propertyName!);
    }

    /// <summary>
    /// A call with a single name binds to the overload above, so this one is reached only with two
    /// or more names or with an array.
    /// </summary>
    protected void SetValue<PropertyType>(ref PropertyType field, PropertyType value, params string[] affectedProperties)
    {
        WillChangeValue(affectedProperties);

        field = value;

        DidChangeValue(affectedProperties);
    }

    protected override void Dispose(bool disposing)
    {
        // Detaches from the base model so that it stops calling into this object once it is
        // disposed.
        BaseModel.PropertyChanging -= OnPropertyChanging;
        BaseModel.PropertyChanged -= OnPropertyChanged;

        base.Dispose(disposing);
    }
}
