/*
 * Picks the data template for each field of a job interaction by its FieldType, from five template
 * properties the selector's owner sets. An unmapped type throws instead of falling back to a
 * default template.
 */
using DesktopClient.Shared.RestApi.Models.Jobs;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesktopClient.Agent.Win.UiWindows;

public class UserInteractionContentTemplateSelector : DataTemplateSelector
{
    public DataTemplate ButtonFieldTemplate { get; set; }

    public DataTemplate TextFieldTemplate { get; set; }

    public DataTemplate ListFieldTemplate { get; set; }

    public DataTemplate ListFieldItemTemplate { get; set; }

    public DataTemplate MultiSelectFieldTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item)
    {
        // The container-less overload forwards with a null container, so both entry points share
        // the same mapping.
        return SelectTemplateCore(item, null);
    }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        // Every item must be a Field; any other object makes this cast throw InvalidCastException.
        var field = (Field)item;

        // Button and ButtonLink share ButtonFieldTemplate; a template property left unset makes
        // its matching type get null.
        return field.Type switch
        {
            FieldType.Textbox => TextFieldTemplate,
            FieldType.Dropdown => ListFieldTemplate,
            FieldType.Multiselect => MultiSelectFieldTemplate,
            FieldType.Button => ButtonFieldTemplate,
            FieldType.DropdownItem => ListFieldItemTemplate,
            FieldType.ButtonLink => ButtonFieldTemplate,
            _ => throw new UndefinedTemplateException($"Template no defined for the type: {field.Type}")
        };
    }
}
