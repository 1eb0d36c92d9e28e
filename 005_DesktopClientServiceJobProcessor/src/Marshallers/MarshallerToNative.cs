/*
 * Interop marshaler that serializes a managed object to camel-case JSON and passes native code a
 * UTF-8 copy in CoTaskMem memory, which CleanUpNativeData frees again with FreeCoTaskMem. Explicit
 * JsonProperty names take precedence over the camel-case resolver. Only the managed-to-native
 * direction is supported.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DesktopClient.Service.JobProcessor.Marshallers;

internal class MarshallerToNative : ICustomMarshaler
{
    static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver()
    };
    
    public IntPtr MarshalManagedToNative(object ManagedObj) => Marshal.StringToCoTaskMemUTF8(JsonConvert.SerializeObject(ManagedObj, _jsonSerializerSettings));

    public object MarshalNativeToManaged(IntPtr pNativeData) => throw new NotSupportedException();

    public void CleanUpNativeData(IntPtr pNativeData) => Marshal.FreeCoTaskMem(pNativeData);

    public void CleanUpManagedData(object ManagedObj)
    {
    }

    public int GetNativeDataSize() => -1;

    public static ICustomMarshaler GetInstance(string cookie) => new MarshallerToNative();
}
