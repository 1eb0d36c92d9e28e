namespace DesktopClient.Shared.RestApi.Models.StatisticsModels;

public enum ImpressionClassification
{
    None,
    Mono,
    Color
}
