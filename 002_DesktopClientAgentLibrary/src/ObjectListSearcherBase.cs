namespace DesktopClient.Agent.Library
{
    /// <summary>
    /// Base class for scanners.  Holds global properties.
    /// </summary>
    public class ObjectListSearcherBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectListSearcherBase"/> class.
        /// </summary>
        protected ObjectListSearcherBase()
        {
        }

        /// <summary>
        /// Globally accessible scan limit setting.
        /// </summary>
        protected static readonly int s_globalListLimit = 100;
    }
}
