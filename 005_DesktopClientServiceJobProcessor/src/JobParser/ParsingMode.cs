/*
 * Three parsing levels, Basic, Standard and Enhanced, numbered 0, 1 and 2 by default.
 */
namespace DesktopClient.Service.JobProcessor.JobParser
{
    public enum ParsingMode
    {
		Basic,
		Standard,
		Enhanced,
	}
}
