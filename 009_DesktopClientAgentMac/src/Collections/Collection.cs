/*
 * Wraps a read-only list of source models as a fixed list of derived items. Each item is built
 * once at construction by the given factory and then only enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Versioning;
using DesktopClient.Agent.Library.ViewModels;

namespace DesktopClient.Agent.Mac.Collections;

public class Collection<BaseType, T> : IEnumerable<T> where BaseType : NotifyPropertyModel
{
    private readonly List<T> _data;
    public Collection(ReadOnlyCollection<BaseType> originalList, System.Func<BaseType, T> ctorFactory)
    {
        // The list is filled once here. Later changes to the source list are not reflected, and an
        // empty source gives an empty collection.
        _data = originalList.Select(item => ctorFactory(item)).ToList();
    }

    #region IEnumerable implementation
    public IEnumerator<T> GetEnumerator() => _data.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    #endregion
}
