/*
 * List entry contract exposing a name, optional details, selection state and itself as Item.
 */
using System.ComponentModel;

namespace DesktopClient.Agent.Library.ViewModels;

public interface IListItemView : INotifyPropertyChanged
{
    IListItemView Item => this;

    string Name { get; }

    string? Details { get; }

    bool Selected { get; set; }
}
