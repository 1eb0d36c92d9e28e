/*
 * Extracts the host (H), user (P), job name (J) and file name (N) from control file text, one
 * field per line.
 */
namespace DesktopClient.Service.Jobs.Lpr;

internal static class ControlDataFile
{
    public static void Parse(string controlFile, out string hostName, out string userName, out string jobName, out string fileName)
    {
        hostName = string.Empty;
        userName = string.Empty;
        jobName = string.Empty;
        fileName = string.Empty;
        var lines = controlFile.Split('\n');
        foreach (var line in lines)
        {
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }

            // The first character picks the field and the rest of the line is its value. Unknown
            // letters are ignored, a repeated letter keeps its last value, and a missing letter
            // leaves an empty string. Because lines are split only on '\n', any '\r' remains in
            // the value.
            var value = line[1..];
            switch (line[0])
            {
                case 'H':
                    hostName = value;
                    break;

                case 'P':
                    userName = value;
                    break;

                case 'J':
                    jobName = value;
                    break;

                case 'N':
                    fileName = value;
                    break;
            }
        }
    }
}
