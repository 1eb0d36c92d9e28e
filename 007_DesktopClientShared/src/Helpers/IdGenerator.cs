/*
 * Hands out increasing integer ids atomically; the first call returns 2.
 */
namespace DesktopClient.Shared.Helpers;

public class IdGenerator
{
	private int _nextId = 1;

	public int GenerateId() =>
		Interlocked.Increment(ref _nextId);
}
