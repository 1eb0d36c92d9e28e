/*
 * Serialized description of a remote call: the service interface name, the method name, the
 * arguments with their declared types, and any generic arguments.
 */
namespace DesktopClient.Ipc.Common.Services;

public class CallRequest
{
    public string IServiceType { get; set; }
    public string MethodName { get; set; }
    public object[] Parameters { get; set; }
    public Type[] ParameterTypes { get; set; }
    public Type[] GenericArguments { get; set; }
}
