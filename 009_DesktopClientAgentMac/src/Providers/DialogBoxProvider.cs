/*
 * Shows message alerts and yes/no alerts with AppKit's NSAlert, either as a sheet on a given
 * window or as an app-modal alert with no parent. The sheet variants need the parent to be an
 * NSWindowController and await BeginSheetAsync on its window. The parentless variants build and
 * run the alert inside the UI thread provider's InvokeAsync and block there in RunModal. Every
 * variant maps its DialogBoxType through GetAlertStyle, and the yes/no variants compare the
 * returned code with FirstButton.
 */
namespace DesktopClient.Agent.Mac.Providers
{
    using AppKit;
    using System;
    using DesktopClient.Agent.Library.Providers;
    using System.Threading.Tasks;
    using DesktopClient.Agent.Library.Window;

    public class DialogBoxProvider : IDialogBoxProvider
    {
        /// <summary>
        /// AppKit's return code for the first button added to an alert; the yes/no dialogs add
        /// "yes" first, so this value means the user chose yes.
        /// </summary>
        private static readonly nint FirstButton = 1000;
        private readonly DesktopClient.Shared.Providers.ITranslationProvider _translationProvider;
        private readonly IUiThreadProvider _uiThreadProvider;

        public DialogBoxProvider(DesktopClient.Shared.Providers.ITranslationProvider translationProvider, IUiThreadProvider uiThreadProvider)
        {
            this._translationProvider = translationProvider;
            this._uiThreadProvider = uiThreadProvider;
        }

        public Task ShowMessageDialogAsync(IWindow parentWindow, string title, string body, DialogBoxType type)
        {
            // Only a window controller carries the NSWindow the sheet attaches to, so any other
            // IWindow, or null, throws before an alert is built.
            if (parentWindow is not NSWindowController controller)
            {
                throw new ArgumentException("Sender must be a NSWindowController");
            }

            NSAlert dialogAlert = new()
            {
                AlertStyle = GetAlertStyle(type),
                InformativeText = body,
                MessageText = title
            };

            return dialogAlert.BeginSheetAsync(controller.Window);
        }

        public Task ShowMessageDialogAsync(string title, string body, DialogBoxType type)
        {
            // The alert is created and run on the UI thread, as AppKit requires; RunModal blocks
            // until it is dismissed.
            return _uiThreadProvider.InvokeAsync(() =>
            {
                NSAlert dialogAlert = new()
                {
                    MessageText = title,
                    InformativeText = body,
                    AlertStyle = GetAlertStyle(type)
                };

                dialogAlert.RunModal();
            });
        }

        public async Task<bool> ShowYesNoQuestionDialogAsync(IWindow parentWindow, string title, string body)
        {
            if (parentWindow is not NSWindowController controller)
            {
                throw new ArgumentException("Sender must be a NSWindowController");
            }

            NSAlert dialogAlert = new()
            {
                AlertStyle = GetAlertStyle(DialogBoxType.Info),
                InformativeText = body,
                MessageText = title
            };

            // Button order decides the return codes: "yes" is added first and gets 1000, and "no"
            // gets the next code, which never equals FirstButton and so yields false.
            dialogAlert.AddButton(this._translationProvider.GetTranslation("yes"));
            dialogAlert.AddButton(this._translationProvider.GetTranslation("no"));

            var result = await dialogAlert.BeginSheetAsync(controller.Window);
            return (int)result == FirstButton;
        }

        public async Task<bool> ShowYesNoQuestionDialogAsync(string title, string body)
        {
            // Captured by the lambda and set on the UI thread; it is read only after InvokeAsync's
            // task has completed, so the caller sees the modal result.
            bool result = false;

            await _uiThreadProvider.InvokeAsync(() =>
            {
                NSAlert dialogAlert = new()
                {
                    AlertStyle = GetAlertStyle(DialogBoxType.Info),
                    InformativeText = body,
                    MessageText = title
                };

                dialogAlert.AddButton(this._translationProvider.GetTranslation("yes"));
                dialogAlert.AddButton(this._translationProvider.GetTranslation("no"));

                result = dialogAlert.RunModal() == FirstButton;
            });

            return result;
        }

        /// <summary>
        /// Any DialogBoxType value not listed falls back to Informational, the same style Info
        /// uses.
        /// </summary>
        public static NSAlertStyle GetAlertStyle(DialogBoxType type)
        {
            return type switch
            {
                DialogBoxType.Info => NSAlertStyle.Informational,
                DialogBoxType.Error => NSAlertStyle.Critical,
                DialogBoxType.Warning => NSAlertStyle.Warning,
                _ => NSAlertStyle.Informational,
            };
        }
    }
}
