/*
 * Wraps a list field item and its parent field in a registered NSObject so native views can bind
 * to the item's Name through the exported key.
 */
using DesktopClient.Shared.RestApi.Models.Jobs;
using Foundation;
using ObjCRuntime;


namespace DesktopClient.Agent.Mac.ViewModels
{
    [Register (nameof(ListFieldItemViewModel))]
    public class ListFieldItemViewModel: NSObject
    {
        public ListFieldItemViewModel(ListFieldItem field, Field parentField)
        {
            BackingField = field;
            ParentBackingField = parentField;
        }

        public ListFieldItem BackingField { get; }
        public Field ParentBackingField { get; }

        [Export(nameof(Name))]
        public string Name => BackingField.Name;
    }

}
