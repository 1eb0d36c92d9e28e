/*
 * Holds the LPR listening port, 515 by default. Two instances are equal when their ports match,
 * and == and != go through EqualityComparer, so null operands compare without throwing.
 */
namespace DesktopClient.Service.Jobs.Lpr;

internal class LprOptions : IEquatable<LprOptions>
{
    public ushort Port { get; set; } = 515;

    public override bool Equals(object obj)
    {
        return Equals(obj as LprOptions);
    }

    public bool Equals(LprOptions other)
    {
        return other != null && Port == other.Port;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Port);
    }

    public static bool operator ==(LprOptions left, LprOptions right)
    {
        return EqualityComparer<LprOptions>.Default.Equals(left, right);
    }

    public static bool operator !=(LprOptions left, LprOptions right)
    {
        return !(left == right);
    }
}
