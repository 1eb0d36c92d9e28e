using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.Jobs;

public class Questions : List<Question>
{
    [JsonIgnore]
    public Answers Answers => new(this);
}

/// <summary>
/// One dialog of a job script; buttons close it, the other fields are its inputs.
/// </summary>
public class Question
{
    public string Id { get; set; }
    public string Name { get; set; }
    public List<Field> Fields { get; set; } = [];

    [JsonIgnore]
    public IEnumerable<Field> Inputs => Fields.Where(input => input is not ButtonField);

    [JsonIgnore]
    public IEnumerable<ButtonField> Buttons => Fields.OfType<ButtonField>();
}
