/*
 * Shows a question tied to a job and records the user's answer. The constructor wraps the Job and
 * Question in a UserInteractionModel and subscribes to user logout. WindowDidLoad fills the grid
 * with radio buttons or checkboxes for each input, adds the question's buttons and chains keyboard
 * focus. Control handlers write straight into the Question's field objects, so the caller reads
 * answers from the Question after close and the outcome from QuestionResult. The logout
 * subscription is removed when the window closes.
 */
using AppKit;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Mac.Extensions;
using DesktopClient.Agent.Mac.UiControls;
using DesktopClient.Agent.Mac.UiControls.Buttons;
using DesktopClient.Agent.Mac.ViewModels;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Mac.Windows.ScriptInteraction;

[Register(nameof(UserInteractionWindowController))]
class UserInteractionWindowController : WindowController<UserInteractionModel>, IUserScriptInteractionWindow
{
    /// <summary>
    /// Holds every control created, in creation order (input controls first, then buttons); it is
    /// used only to build the responder chain.
    /// </summary>
    private readonly List<NSButton> _controlls = new List<NSButton>();
    private readonly Question _currentQuestion;

    private readonly ITranslationProvider _translationProvider;

    private readonly UserSessionManager _userSessionManager;

    /// <summary>
    /// The translation is looked up again on every read.
    /// </summary>
    public override string WindowTitle
    {
        get
        {
            return _translationProvider.GetTranslation("ScriptInteraction.Window.Title");
        }
    }

    /// <summary>
    /// Button clicks set Ok explicitly, and Ok stays if the window closes any other way.
    /// </summary>
    public QuestionResult QuestionResult { get; set; } = QuestionResult.Ok;

    public UserInteractionWindowController(IntPtr handle)
        : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public UserInteractionWindowController(NSCoder coder)
        : base(coder)
    {
    }

    public UserInteractionWindowController(Job job,
                                           Question question,
                                           ITranslationProvider translationProvider,
                                           UserSessionManager userSessionManager,
                                           AccountFormatter accountFormatter,
                                           LocalizationsJobDetailsModel localizationsJobDetailsModel)
        : base(nameof(UserInteractionWindow), new UserInteractionModel(new JobModel(new JobViewModel(job, accountFormatter), localizationsJobDetailsModel), question))
    {
        _translationProvider = translationProvider;
        _userSessionManager = userSessionManager;
        _currentQuestion = question;

        // This is removed only in Window_WillClose, which is hooked in WindowDidLoad; if the
        // window never loads, the handler stays attached to the session manager.
        _userSessionManager.UserLogout += OnUserLoggedOut;
    }

    public new UserInteractionWindow Window
    {
        get { return (UserInteractionWindow)base.Window; }
    }

    void Window_WillClose(object? sender, EventArgs e)
    {
        _userSessionManager.UserLogout -= OnUserLoggedOut;
    }

    public override void WindowDidLoad()
    {
        base.WindowDidLoad();

        // Hooked here rather than in the constructor because the window exists only after loading.
        Window.WillClose += Window_WillClose;
        JobInfoView.Model = Model.Job;

        PopulateWithData();
    }

    private void PopulateWithData()
    {
        foreach (var entry in _currentQuestion.Inputs.Select((value, i) => (value, i)))
        {
            var field = entry.value;
            // An empty row separates consecutive inputs; for example, three inputs get two spacer
            // rows.
            if (entry.i > 0)
            {
                // Not the first row - we need to add a spacer after the last row
                GridView.AddRow(Array.Empty<NSView>());
            }

            if (field is ListField listField)
            {
                CreateRadioBoxes(listField);
            }
            else if (field is MultiSelectField multiSelectField)
            {
                CreateCheckBoxes(multiSelectField);
            }
            else
            {
                // Any other field type stops population here, before any buttons are created.
                throw new InvalidOperationException($"Unsupported field type. | type={field.Type}");
            }
        }

        CreateButtons();

        if (_controlls.Count > 0)
        {
            var initialFirstResponder = Window.InitialFirstResponder;
            NSControl? lastResponder = null;

            // Ordering by a bool descending puts PrimaryButtons first, and the stable sort keeps
            // creation order within each group. For example, [radio1, radio2, Cancel, OK] becomes
            // [OK, radio1, radio2, Cancel]. The first control takes focus, and each control's
            // NextResponder points to the next one.
            foreach (var control in _controlls.OrderByDescending(control => control is PrimaryButton))
            {
                if (lastResponder is null)
                {
                    Window.MakeFirstResponder(control);
                }
                else
                {
                    lastResponder.NextResponder = control;
                }

                lastResponder = control;
            }

            if (lastResponder is not null)
            {
                // The last control points back to the window's original initial responder, closing
                // the loop.
                lastResponder.NextResponder = initialFirstResponder;
            }
        }

        // This runs even when no controls were added.
        Window.RecalculateKeyViewLoop();
    }

    private void CreateButtons()
    {
        // Ids are lowered before matching, so "OK" or "Yes" also becomes a primary button.
        var positiveButtons = new[] { "print", "yes", "ok" };

        foreach (var button in _currentQuestion.Buttons)
        {
            var lowerId = button.Id.ToLower();

            if (positiveButtons.Exists(id => id == lowerId))
            {
                AddButton(button, true);
            }
            else
            {
                AddButton(button, false);
            }
        }
    }

    /// <summary>
    /// Both kinds of button mark their own ButtonField.Value true and then close with Ok; the
    /// buttons not clicked keep their Value. Only non-positive buttons become push-on/push-off
    /// toggles.
    /// </summary>
    private void AddButton(ButtonField buttonField, bool possitiveConfirmingButton)
    {
        NSButton button;
        if (possitiveConfirmingButton)
        {
            button = new PrimaryButton(buttonField.Name, () =>
            {
                buttonField.Value = true;
                OnButtonClicked(this, EventArgs.Empty);
            });
        }
        else
        {
            button = new CustomButton(buttonField.Name, () =>
            {
                buttonField.Value = true;
                OnButtonClicked(this, EventArgs.Empty);
            });
            button.SetButtonType(NSButtonType.PushOnPushOff);
        }

        button.State = possitiveConfirmingButton ? NSCellStateValue.On : NSCellStateValue.Off;

        _controlls.Add(button);

        // Trailing gravity stacks the buttons at the trailing edge in the order they are added.
        ButtonStackView.AddView(button, NSStackViewGravity.Trailing);
    }

    /// <summary>
    /// Only the first row carries the label; later rows get an empty NSView so each checkbox stays
    /// in the second grid column.
    /// </summary>
    private void CreateCheckBoxes(MultiSelectField checkBoxList)
    {
        // Add label with question name next to the first item
        NSView label = NSTextField.CreateLabel(checkBoxList.Name + ":");

        foreach (var item in checkBoxList.Items)
        {
            var checkBox = NSButton.CreateCheckbox(item.Name,
                                                   () =>
                                                   {
                                                       // A null Selected counts as false when toggled.
                                                       // Value is rebuilt from all items in their order;
                                                       // for example, with A and C checked it becomes
                                                       // [A.Value, C.Value]. The checkbox's starting state
                                                       // is not read from item.Selected.
                                                       item.Selected = !item.Selected.GetValueOrDefault();
                                                       checkBoxList.Value = checkBoxList.Items.Where(x => x.Selected.GetValueOrDefault()).Select(x => (object)x.Value).ToArray();
                                                   });

            _controlls.Add(checkBox);

            GridView.AddRow(new NSView[] { label, checkBox });

            label = new NSView();
        }
    }

    private void CreateRadioBoxes(ListField radioList)
    {
        // Add label with question name next to the first item
        NSView label = NSTextField.CreateLabel(radioList.Name + ":");

        // The click handler clears every item before selecting this one, so exactly one item is
        // Selected afterwards, and the list's Value becomes that item's Value.
        foreach (var (item, i) in radioList.Items.Select((value, i) => (value, i)))
        {
            var radioButton = NSButton.CreateRadioButton(item.Name, () =>
            {
                //Set All items to be unselected
                radioList.Items.ForEach(x => x.Selected = false);

                item.Selected = true;
                radioList.Value = item.Value;
            });

            // Only the on-screen state of the first radio is set here; item.Selected and
            // radioList.Value change only when a radio is clicked.
            radioButton.State = i == 0 ? NSCellStateValue.On : NSCellStateValue.Off;

            _controlls.Add(radioButton);

            GridView.AddRow(new NSView[] { label, radioButton });

            label = new NSView();
        }
    }

    private void OnUserLoggedOut(object? sender, EventArgs e)
    {
        // Logout may be raised off the main thread, so the result is set and the window closed on
        // the main thread.
        NSRunningApplication.CurrentApplication.InvokeOnMainThread(() =>
        {
            QuestionResult = QuestionResult.UserLoggedOut;
            Close();
        });
    }

    private void OnButtonClicked(object? sender, EventArgs e)
    {
        QuestionResult = QuestionResult.Ok;
        Close();
    }

    [Outlet]
    private CustomActionsButtonLayout ButtonStackView { get; set; }

    [Outlet]
    private NSGridView GridView { get; set; }

    [Outlet]
    private NSStackView HeaderStackView { get; set; }

    [Outlet]
    private NSScrollView InputScrollView { get; set; }

    [Outlet]
    private DesktopClient.Agent.Mac.Control.CustomViews.JobInfoView JobInfoView { get; set; }

    [Outlet]
    private NSStackView MainStackView { get; set; }

    /// <summary>
    /// Delete is the only path that sets QuestionResult.Delete; a logout sets UserLoggedOut, every other close leaves Ok.
    /// </summary>
    [Action("OnDeleteButtonClicked:")]
    private void OnDeleteButtonClicked(NSButton sender)
    {
        QuestionResult = QuestionResult.Delete;
        Close();
    }

    /// <summary>
    /// Each outlet is disposed only if set, then cleared.
    /// </summary>
    void ReleaseDesignerOutlets()
    {
        if (ButtonStackView is not null)
        {
            ButtonStackView.Dispose();
            ButtonStackView = null;
        }

        if (GridView is not null)
        {
            GridView.Dispose();
            GridView = null;
        }

        if (HeaderStackView is not null)
        {
            HeaderStackView.Dispose();
            HeaderStackView = null;
        }

        if (InputScrollView is not null)
        {
            InputScrollView.Dispose();
            InputScrollView = null;
        }

        if (MainStackView is not null)
        {
            MainStackView.Dispose();
            MainStackView = null;
        }

        if (JobInfoView != null)
        {
            JobInfoView.Dispose();
            JobInfoView = null;
        }
    }
}
