/*
 * Captures a user's username and full name at construction for binding, so later changes on that
 * User object are not reflected.
 */
using DesktopClient.Shared.Models;

namespace DesktopClient.Agent.Library.ViewModels
{
    public class UserViewModel : NotifyPropertyModel
    {
        public string UserName { get; }
        public string Fullname { get; }

        public UserViewModel(User user)
        {
            UserName = user.Username;
            Fullname = user.Fullname;
        }
    }
}
