using System.Collections;
using System.Collections.Generic;
using DesktopClient.Shared.RestApi.Models.DriverStore;

namespace DesktopClient.Shared.Models.Messages.Topics.DriverStoreChanged;

/// <summary>
/// Marks the payload as a collection type. Enumerating it always throws NotSupportedException.
/// </summary>
public class DriverStoreChanged : IEnumerable<DriversCapturesCollection>
{
    public IEnumerator<DriversCapturesCollection> GetEnumerator()
    {
        throw new System.NotSupportedException();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        throw new System.NotSupportedException();
    }
}
