using System.Diagnostics;

namespace DesktopClient.Agent.Library.Utils;

/// <summary>
/// Provides a mechanism for reading card data from keyboard input, simulating how card readers emit scan data as rapid
/// keystrokes.
/// </summary>
/// <remarks>CardReader captures input by monitoring keystrokes that occur within a configurable threshold,
/// distinguishing between actual card scans and manual input. This is useful for applications that need to process card
/// data from physical card readers that emit data as keyboard input. Typically, the OnKeyDown method should be called
/// for each key event, and the caller checks the result to determine whether a complete card value has been read or
/// more input is needed. This class is not thread-safe; instances should be used from a single thread. The threshold
/// between inputs for valid card data is 200ms by default but can be adjusted.</remarks>
public class CardReader
{
    /// <summary>
    /// Characters collected for the current scan; reset when a gap exceeds the threshold.
    /// </summary>
    public string Value { get; private set; } = string.Empty;

    private readonly TimeSpan _keystrokeThreshold;
    private readonly Stopwatch _stopWatch = new();

    /// <summary>
    /// Threshold is in milliseconds; the stopwatch starts at once so the first key is measured from
    /// construction.
    /// </summary>
    public CardReader(int keystrokeThreshold = 200)
    {
        _keystrokeThreshold = TimeSpan.FromMilliseconds(keystrokeThreshold);
        _stopWatch.Start();
    }

    public enum KeyUpResult
    {
        Processed,
        Ignored,
        Finished
    }

    public KeyUpResult OnKeyDown(char keyCode)
    {
        bool insideKeystrokeThreshold = _stopWatch.Elapsed < _keystrokeThreshold;

        // Carriage return (13) or code 3 ends a scan, but only if characters were read and the
        // terminator came quickly; a slow Enter is treated as manual input.
        if (keyCode == 13 || keyCode == 3)
        {
            return Value.Length > 0 && insideKeystrokeThreshold
                ? KeyUpResult.Finished
                : KeyUpResult.Ignored;
        }

        // This condition is for detecting individual key presses
        // and ignore the special keys that are pressed when the card is inserted.
        if (keyCode < 32)
        {
            return KeyUpResult.Ignored;
        }

        // A slow keystroke starts a new value, discarding earlier typed characters.
        if (!insideKeystrokeThreshold)
        {
            Value = string.Empty;
        }

        Value += keyCode;

        // Restarted only for accepted characters, so ignored control keys do not extend the timing
        // window.
        _stopWatch.Restart();
        return KeyUpResult.Processed;
    }
}
