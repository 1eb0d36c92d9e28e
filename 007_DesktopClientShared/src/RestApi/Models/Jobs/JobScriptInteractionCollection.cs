namespace DesktopClient.Shared.RestApi.Models.Jobs;

/// <summary>
/// Scripts the server runs before printing, one per job that needs the user's answers.
/// </summary>
public class JobScriptInteractionCollection
{
    public List<JobScript> Scripts { get; set; } = [];
    public int Count { get; set; }
}

public class JobScript
{
    public int JobId { get; set; }
    public Questions FieldSets { get; set; } = [];
}
