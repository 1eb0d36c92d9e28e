namespace DesktopClient.Shared.RestApi.Models.Jobs;

/// <summary>
/// An input of a script question; FieldConverter picks the class by Type.
/// </summary>
public class Field
{
    public string Id { get; set; }
    public string Name { get; set; }
    public FieldType Type { get; set; }
    public object? Value { get; set; }
}

public class TextField : Field
{
}

public class ButtonField : Field
{
    public bool IsConfirmationButton { get; set; }
}

public class ListFieldItem : Field
{
    public bool? Selected { get; set; }
}

public class ListField : Field
{
    public List<ListFieldItem> Items { get; set; } = [];
}

public class MultiSelectFieldItem : ListFieldItem
{
}

public class MultiSelectField : Field
{
    public List<MultiSelectFieldItem> Items { get; set; } = [];
}

public enum FieldType
{
    Textbox,
    Dropdown,
    DropdownItem,
    Multiselect,
    Radio,
    Button,
    ButtonLink
}
