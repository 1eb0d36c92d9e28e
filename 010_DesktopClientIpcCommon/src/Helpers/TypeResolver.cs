/*
 * Finds a Type by its full name across the loaded assemblies, caching hits in a dictionary guarded
 * by a lock.
 */
namespace DesktopClient.Ipc.Common.Helpers;

public static class TypeResolver
{
    private static readonly Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();

    public static Type? GetTypeByName(string typeFullName)
    {
        lock (_typeCache)
        {
            if (_typeCache.TryGetValue(typeFullName, out var result))
                return result;

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            // Searches the assemblies in reverse load order and caches the first match. A name
            // that is never found is not cached, so each later lookup scans again.
            foreach (var assembly in assemblies.Reverse())
            {
                result = assembly.GetType(typeFullName);

                if (result != null)
                {
                    _typeCache[typeFullName] = result;
                    return result;
                }
            }
        }
        
        return null;
    }
}
