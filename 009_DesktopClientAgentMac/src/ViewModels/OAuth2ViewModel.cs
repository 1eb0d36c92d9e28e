/*
 * Mac wrapper over the shared OAuth2 view model that passes the sign-in URL, the loading flag, the
 * window and the refresh and close events through to BaseModel, and routes the web view's
 * navigation start, completion and close to it.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels
{
    [Register ("OAuth2Model")]
    public class OAuth2ViewModel: ViewModel<Library.ViewModels.OAuth2ViewModel>
    {
        public event EventHandler RefreshRequested
        {
            add => BaseModel.RefreshRequested += value;
            remove => BaseModel.RefreshRequested -= value;
        }

        public event EventHandler CloseRequested
        {
            add => BaseModel.CloseRequested += value;
            remove => BaseModel.CloseRequested -= value;
        }

        public IWindow Window
        {
            get => BaseModel.Window;
            set => BaseModel.Window = value;
        }
        
        [ExportExtended("IsLoading")]
        public bool IsLoading => BaseModel.IsLoading;
        
        
        public Uri OAuth2Url => BaseModel.OAuth2Url;

        public OAuth2ViewModel(Library.ViewModels.OAuth2ViewModel baseViewModel) : base(baseViewModel)
        {
        }

        public bool OnNavigationStarted(string uri)
        {
            // Whatever the base model decides for this URI is returned as is.
            return BaseModel.OnNavigationStarted(uri);
        }

        public void OnNavigationCompleted()
        {
            BaseModel.OnNavigationCompleted();
        }

        public void OnClose()
        {
            // The close is forwarded only when the closed command can execute; otherwise the call
            // has no effect.
            if (BaseModel.ViewClosedCommand.CanExecute(null))
            {
                BaseModel.ViewClosedCommand.Execute(null);
            }
        }
    }
}
