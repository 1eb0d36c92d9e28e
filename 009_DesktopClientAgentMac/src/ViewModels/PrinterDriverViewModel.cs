/*
 * Mac wrapper over the shared printer driver view model that exposes the name, details, selection,
 * configuration name and notes to bindings, plus the presets and printer info, all backed by
 * BaseModel.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using Foundation;
using PrinterDriverCore.Models;

namespace DesktopClient.Agent.Mac.ViewModels
{
    [Register (nameof(PrinterDriverViewModel))]
    public class PrinterDriverViewModel : ViewModel<Library.ViewModels.PrinterDriverViewModel>
    {
        [ExportExtended("Name")]
        public string Name => BaseModel.Name;

        [ExportExtended("Details")]
        public string Details => BaseModel.Details;
        
        [ExportExtended("Selected")]
        public bool Selected
        {
            get => BaseModel.Selected;
            set => BaseModel.Selected = value;
        }

        [ExportExtended("ConfigurationName")]
        public string ConfigurationName
        {
            get => BaseModel.ConfigurationName;
            set => BaseModel.ConfigurationName = value;
        }

        [ExportExtended("Notes")]
        public string Notes
        {
            get => BaseModel.Notes;
            // Notes are capped at 256 characters: a 300-character value is stored as its first
            // 256, a 255-character one is unchanged, and null or empty values pass as they are.
            set => BaseModel.Notes = string.IsNullOrEmpty(value) || value.Length < 256 ? value : value.Substring(0, 256);
        }

        public IEnumerable<PresetViewModel> Presets => BaseModel.Presets;
        public PrinterInfo PrinterInfo => BaseModel.PrinterInfo;

        public PrinterDriverViewModel(Library.ViewModels.PrinterDriverViewModel baseViewModel): base(baseViewModel)
        {
        }
    }
}
