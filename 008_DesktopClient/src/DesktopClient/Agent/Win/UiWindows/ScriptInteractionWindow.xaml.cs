/*
 * A dialog window that shows a script job's details and question and records the user's answers
 * directly into the Question's button, list and multi-select fields. Each answer button closes the
 * window with QuestionResult set to Ok. The delete button closes it with Delete. If the user
 * session ends first, the window closes itself with UserLoggedOut. The session subscription made
 * in the constructor is removed again in the Closed handler.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Library.Providers.UI;

namespace DesktopClient.Agent.Win.UiWindows
{
    internal sealed partial class ScriptInteractionWindow : BaseWindow, INotifyPropertyChanged, IUserScriptInteractionWindow
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Read-only binding source taken from the job view model built in the constructor, and
        /// refreshed through PropertyChanged on activation.
        /// </summary>
        public string ShowedJobDetails => _jobViewModel.Details;

        private readonly Question _currentQuestion;
        private readonly UserSession _userSession;
        private readonly Job _currentJob;
        private readonly AppOptions _appOptions;
        private readonly JobViewModel _jobViewModel;

        /// <summary>
        /// Stays Ok unless the delete button is used or the user signs out (UserLoggedOut).
        /// </summary>
        public QuestionResult QuestionResult { get; set; } = QuestionResult.Ok;

        public ScriptInteractionWindow(Job job, Question question,
            AppOptions appOptions, ITranslationProvider translationProvider, UserSession userSession, AccountFormatter accountFormatter) : base()
        {
            this.InitializeComponent();
            // The window title is looked up through the translation provider. The window is 450 by
            // 200, centred and not kept on top.
            Initialize(appOptions, translationProvider.GetTranslation("ScriptInteraction.Window.Title"),
                new Windows.Foundation.Size(450, 200), WindowAligment.Center, isAlwaysOnTop: false);
            this.Closed += ScriptInteractionWindow_Closed;

            _currentJob = job;
            _jobViewModel = new JobViewModel(_currentJob, accountFormatter);
            _appOptions = appOptions;
            _currentQuestion = question;
            _userSession = userSession;
            _userSession.SessionEnded += OnUserLoggedOut;
            this.Activated += ScriptInteractionWindow_Activated;

        }

        private void ScriptInteractionWindow_Activated(object sender, WindowActivatedEventArgs args)
        {
            // A null property name tells bindings that every property may have changed, so
            // ShowedJobDetails is re-read each time the window is activated.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        private void ScriptInteractionWindow_Closed(object sender, WindowEventArgs args)
        {
            // Both handlers are detached so that a session ending after the window has closed no
            // longer calls Close on it.
            Closed -= ScriptInteractionWindow_Closed;
            _userSession.SessionEnded -= OnUserLoggedOut;
        }

        private void OnUserLoggedOut(object sender, EventArgs e)
        {
            // The result change and Close are queued on the window's dispatcher, so they run on
            // its UI thread whichever thread raises SessionEnded.
            DispatcherQueue.TryEnqueue(() =>
            {
                QuestionResult = QuestionResult.UserLoggedOut;
                Close();
            });
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            QuestionResult = QuestionResult.Ok;
            Close();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            QuestionResult = QuestionResult.Delete;
            Close();
        }

        private void QuestionButton_Click(object sender, RoutedEventArgs e)
        {
            var fieldId = (sender as Button).Tag.ToString();
            // The button's Tag is expected to hold the Id of a question button. First throws if no
            // Id matches.
            _currentQuestion.Buttons.First(b => b.Id == fieldId).Value = true;
            // Reuses the plain button handler, so the window closes with Ok after the chosen
            // button's Value is set.
            Button_Click(sender,e);
        }

        private void SingleFieldItem_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton RadioButtonItem = sender as RadioButton;
            if (RadioButtonItem != null)
            {
                var field = _currentQuestion.Inputs.First() as ListField;
                // Maps the radio button's displayed text back to the list item with that Name and
                // stores that item's Value. For example, content "High" stores the Value of the
                // item named "High".
                var item = field.Items.First(listItem => listItem.Name == (string)RadioButtonItem.Content);
                field.Value = item.Value;
            }
        }

        private void SingleFieldItem_UnChecked(object sender, RoutedEventArgs e)
        {
            RadioButton RadioButtonItem = sender as RadioButton;
            if (RadioButtonItem != null)
            {
                var field = _currentQuestion.Inputs.First() as ListField;
                // Unchecking clears the selection, so the field has no Value while no radio button
                // is checked.
                field.Value = null;
            }
        }

        private void MultiFieldItem_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                var field = _currentQuestion.Inputs.First() as MultiSelectField;
                var value = (System.Collections.Generic.List<string>)field.Value;

                // The list is created on the first check. Checking "A" then "B" gives ["A","B"],
                // and unchecking "A" later leaves ["B"].
                value ??= new System.Collections.Generic.List<string>();
                value.Add((string)checkBox.Content);
                field.Value = value;
            }
        }

        private void MultiFieldItem_UnChecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                var field = _currentQuestion.Inputs.First() as MultiSelectField;
                var value = (System.Collections.Generic.List<string>)field.Value;
                // If nothing was checked before, there is no list and nothing to remove.
                if (value != null)
                {
                    value.Remove((string)checkBox.Content);
                    field.Value = value;
                }
            }
        }

        private void Button_Loaded(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button is null)
            {
                return;
            }
            // Only the button marked as the confirmation button gets the app's primary button
            // style. The others keep their default style.
            if (_currentQuestion.Buttons.First(x => (object)x.Id == button.Tag).IsConfirmationButton)
            {
                button.Style = Application.Current.Resources["PrimaryDefaultButtonStyle"] as Style;
            }            
        }
    }
}
