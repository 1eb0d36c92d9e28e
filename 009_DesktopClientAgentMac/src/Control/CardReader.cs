/*
 * Builds Value from printable keys typed within a threshold of each other, so only fast bursts
 * accumulate; a terminator key reports Finished for a pending fast burst.
 */
using System;

namespace DesktopClient.Agent.Mac.Control;

internal class CardReader
{
    private readonly TimeSpan _keystrokeThreshold;
    private DateTime _lastTimeReaded;

    public string Value { get; private set; } = string.Empty;

    public CardReader(int keystrokeThreshold = 200)
    {
        this._keystrokeThreshold = TimeSpan.FromMilliseconds(keystrokeThreshold);
    }

    public KeyUpResult OnKeyDown(char keyCode)
    {
        // The first key compares against the default timestamp, so it is never fast.
        var isFastWrite = DateTime.Now.Subtract(this._lastTimeReaded) < this._keystrokeThreshold;

        switch (keyCode)
        {
            case '\r':
            case (char)0x0003:
                // Keys "1", "2" and a carriage return 50 ms apart give Finished with Value "12",
                // which stays set.
                return (this.Value.Length > 0 && isFastWrite) ? KeyUpResult.Finished : KeyUpResult.Ignored;
            default:
                if (keyCode < 0x20)
                    return KeyUpResult.Ignored;
                break;
        }

        // A slow key drops the earlier characters and starts over.
        if (!isFastWrite)
        {
            this.Value = string.Empty;
        }

        this.Value += keyCode;
        this._lastTimeReaded = DateTime.Now;

        return KeyUpResult.Processed;
    }

    public enum KeyUpResult
    {
        Processed,
        Ignored,
        Finished
    }
}
