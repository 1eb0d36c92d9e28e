/*
 * Shows a notification popup in the lower-left corner that closes itself after the notification's
 * timeout, or when a button is clicked, and stores the outcome in Result. The constructor fills
 * the bindable properties, which raise PropertyChanged, from the notification and the app options.
 * Once the window has loaded, the timer starts. Either an action control is placed beside the body
 * text, or the body's width is capped to the grid. The body text is built as one paragraph in
 * which each {n} placeholder becomes a bold run from BodyParam. Closing always goes through the
 * dispatcher queue, and the Closed handler detaches the handlers that were attached earlier.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Timers;
using CommunityToolkit.WinUI;
using DesktopClient.Agent.Win.UiWindows.UserControls;
using DesktopClient.Shared.Models;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.ApplicationModel.Resources;
using Serilog;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Brush = Microsoft.UI.Xaml.Media.Brush;
using Paragraph = Microsoft.UI.Xaml.Documents.Paragraph;
using Run = Microsoft.UI.Xaml.Documents.Run;

namespace DesktopClient.Agent.Win.UiWindows;

internal sealed partial class NotificationWindow : BaseWindow, INotifyPropertyChanged
{
	/// <summary>
	/// The interval is Notification.Timeout in milliseconds, and Elapsed is raised on a thread-pool
	/// thread rather than the UI thread.
	/// </summary>
	private readonly System.Timers.Timer _timer;
	private string _appTitle = null!;
	private string _title = null!;
	private string _message = null!;
	private string _yesBtnText = null!;

	private string _cancelBtnText = null!;
	private UserControl? _notificationAction;
	private readonly Notification _notification;
	public ImageSource _iconImageSource { get; set; }
	public ImageSource IconImageSource
	{
		get => _iconImageSource;
		set
		{
			_iconImageSource = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconImageSource)));
		}
	}
	public string AppTitle
	{
			get => _appTitle;
		set
		{
			_appTitle = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AppTitle)));
		}
	}

	public string TextTitle
	{
		get => _title;
		set
		{
			_title = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextTitle)));
		}
	}

	public string TextMessage
	{
		get => _message;
		set
		{
			_message = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextMessage)));
		}
	}

	public string YesBtnText
	{
		get => _yesBtnText;
		set
		{
			_yesBtnText = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(YesBtnText)));
		}
	}

	public string CancelBtnText
	{
		get => _cancelBtnText;
		set
		{
			_cancelBtnText = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CancelBtnText)));
		}
	}

	public event PropertyChangedEventHandler? PropertyChanged;
	/// <summary>
	/// This is true only when the notification is an InteractiveNotification, and it is fixed in
	/// the constructor.
	/// </summary>
	public bool UserInteraction { get; }
	/// <summary>
	/// This is true only after the Yes button is clicked; both a timeout and the No button leave it
	/// false.
	/// </summary>
	public bool Result { get; private set; }


	/// <inheritdoc />
	public NotificationWindow(Notification notification, Shared.Configuration.Options.AppOptions appOptions)
	{
		_notification = notification;

		InitializeComponent();

		Initialize(appOptions, null, null, WindowAligment.LeftDownCorner,
			true, true, false, false, true);
		IconImageSource =
			new BitmapImage(new Uri($"ms-appx:///Assets/Light/AppIcons/{appOptions.Brand}/AppIcon.ico"));

		SetRoundedBorderToWindow();

		Closed += NotificationWindow_Closed;
		// The timer is created here but not started until the window has loaded, so the timeout
		// counts from when the window is displayed.
		_timer = new System.Timers.Timer(_notification.Timeout);
		_timer.Elapsed += _timer_Elapsed;

		if (_notification is InteractiveNotification interactiveNotification)
		{
			UserInteraction = true;
			CancelBtnText = interactiveNotification.CancelButtonText;
			YesBtnText = interactiveNotification.YesButtonText;
		}

		AppTitle = appOptions.BrandedAppName;
		// When TitleParam is null, Title is formatted with no arguments, so any {n} in it needs a
		// matching TitleParam entry to format.
		TextTitle = string.Format(_notification.Title, _notification.TitleParam ?? Array.Empty<string>());

		AppWindow.IsShownInSwitchers = false;
		WindowLoaded += OnWindowLoaded;
	}

	private void OnWindowLoaded(object sender, EventArgs e)
	{
		_timer.Start();

		if (_notification.NotificationAction is not null)
		{
			InitializeNotificationAction();
		}
		else
		{
			ToastWindowGrid.SizeChanged += OnToastWindowGridSizeChagned;
		}
	}

	private void InitializeNotificationAction()
	{
		// For any action type other than copy-to-clipboard, the switch returns early, so nothing
		// is added to the grid and _notificationAction stays null.
		_notificationAction = null;

		switch (_notification.NotificationAction)
		{
			case CopyToClipboardNotificationAction copyAction:
				_notificationAction = new NotificationCopyButtonAction(copyAction.TextToBeCopied);
				break;
			default:
				return;
		}

		// The action control goes into row 1, column 1 of the grid, next to the body text.
		Grid.SetRow(_notificationAction, 1);
		Grid.SetColumn(_notificationAction, 1);

		_notificationAction.SizeChanged += OnNotificationActionControlSizeChanged;
		ToastWindowGrid.Children.Add(_notificationAction);
	}

	private void OnNotificationActionControlSizeChanged(object sender, SizeChangedEventArgs e)
	{
		var notificationActionDesiredWidth = _notificationAction!.DesiredSize.Width;
		var totalWidth = ToastWindowGrid.DesiredSize.Width;

		// The body gets whatever width the action control leaves; for example, a 360-wide grid and
		// a 60-wide button give a body width of 300.
		ToastContentBodyRichTextBox.Width = totalWidth - notificationActionDesiredWidth;
	}


	private void OnToastWindowGridSizeChagned(object sender, SizeChangedEventArgs e)
	{
		// With no action control, the body may use the grid's full desired width but no more.
		ToastContentBodyRichTextBox.MaxWidth = ToastWindowGrid.DesiredSize.Width;
	}

	private void _timer_Elapsed(object? sender, ElapsedEventArgs e)
	{
		Result = false;
		// This runs on the timer's thread, so CloseWindow must marshal the close onto the UI
		// thread.
		CloseWindow();
	}

	private void NotificationWindow_Closed(object sender, WindowEventArgs args)
	{
		_timer.Elapsed -= _timer_Elapsed;
		Closed -= NotificationWindow_Closed;

		if (_notificationAction is not null)
		{
			_notificationAction.SizeChanged -= OnNotificationActionControlSizeChanged;
		}

		ToastWindowGrid.SizeChanged -= OnToastWindowGridSizeChagned;
	}

	private void BtnYes_Click(object sender, RoutedEventArgs e)
	{
		Result = true;
		CloseWindow();
	}

	private void BtnNo_Click(object sender, RoutedEventArgs e)
	{
		Result = false;
		CloseWindow();
	}

	private void CloseWindow()
	{
		// TryEnqueue runs Close on the window's UI thread whichever thread calls this, whether the
		// timer or a button handler.
		DispatcherQueue.TryEnqueue(Close);
	}

	private void OnBodyRichTextBlockLoaded(object sender, RoutedEventArgs e)
	{
		var richTextBlock = sender as RichTextBlock;
		richTextBlock!.Blocks.Clear();

		if (string.IsNullOrEmpty(_notification.Body))
		{
			richTextBlock.Visibility = Visibility.Collapsed;

			return;
		}

		// Because the pattern captures, the placeholders stay in the output; for example, "Copy
		// {0} now" splits into "Copy ", "{0}" and " now".
		var bodyChunks = StringSplitParameterRegex().Split(_notification.Body);
		var paragraph = new Paragraph();

		foreach (var chunk in bodyChunks)
		{
			if (StringParameterRegex().IsMatch(chunk))
			{
				var bold = new Bold();
				// The braces are stripped before parsing, so "{1}" gives index 1, and BodyParam
				// must have an entry at that index.
				var paramIndex = int.Parse(chunk[1..^1]);

				bold.Inlines.Add(new Run { Text = _notification.BodyParam[paramIndex] });
				paragraph.Inlines.Add(bold);

				continue;
			}

			paragraph.Inlines.Add(new Run { Text = chunk });
		}

		richTextBlock.Blocks.Add(paragraph);
	}

	/// <summary>
	/// The 500 ms timeout bounds each match, and the capture group is what keeps the placeholders
	/// in the Split result.
	/// </summary>
	[GeneratedRegex(@"(\{\d+\})", RegexOptions.None, 500)]
	private static partial Regex StringSplitParameterRegex();

	[GeneratedRegex(@"{\d+}", RegexOptions.None, 500)]
	private static partial Regex StringParameterRegex();
}
