/*
 * Mac wrapper that exposes the shared user view model's user name and full name to bindings under
 * the keys Username and Fullname.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopClient.Agent.Library.ViewModels;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels;

public class UserViewModel: ViewModel<Library.ViewModels.UserViewModel>
{
    [ExportExtended("Username")]
    public string Username => BaseModel.UserName;

    [ExportExtended("Fullname")] 
    public string Fullname => BaseModel.Fullname;

    public UserViewModel(Library.ViewModels.UserViewModel userViewModel): base(userViewModel)
    {
    }
}
