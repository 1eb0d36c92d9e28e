/*
 * Mac wrapper over the shared login view model. The window, the close event and the state flags
 * pass straight through to BaseModel, and key presses are handed on as a task. The unload and
 * sign-in actions run their base commands only when those commands report that they can execute.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopClient.Agent.Library.Window;
using Foundation;
using DesktopClient.Agent.Library.ViewModels;
using System;

namespace DesktopClient.Agent.Mac.ViewModels
{
    /// <summary>
    /// Model used to manage Login
    /// </summary>
    [Register ("LoginModel")]
    internal class LoginViewModel : ViewModel<Library.ViewModels.LoginViewModel>
    {
        public IWindow Window
        {
            get => BaseModel.Window;
            set => BaseModel.Window = value;
        }

        public event EventHandler CloseRequested
        {
            add => BaseModel.CloseRequested += value;
            remove => BaseModel.CloseRequested -= value;
        }

        [ExportExtended("LoginOnGoing")]
        public bool LoginOnGoing => BaseModel.LoginOnGoing;

        [ExportExtended("OAuth2Enabled")]
        public bool OAuth2Enabled => BaseModel.OAuth2Enabled;

        public LoginViewModel(Library.ViewModels.LoginViewModel baseViewModel) : base(baseViewModel)
        {
        }

        public void OnWindowsUnloaded()
        {
            if (BaseModel.ViewUnloadedCommand.CanExecute(null))
            {
                BaseModel.ViewUnloadedCommand.Execute(null);
            }
        }

        /// <summary>
        /// On each key down
        /// </summary>
        public Task OnKeyDownAsync(KeyEventArgs e)
        {
            // Returns the base model's task unchanged so the caller can await the handling of the
            // key.
            return BaseModel.OnKeyDownAsync(e);
        }

        #region ExportExtended

        [ExportExtended("SignInWith")]
        public void SignInWith()
        {
            // Runs with a null parameter; a click while the command cannot execute is dropped.
            if (BaseModel.SignButtonClickCommand.CanExecute(null))
            {
                BaseModel.SignButtonClickCommand.Execute(null);
            }
        }

        #endregion ExportExtended
    }
}
