/*
 * Interop marshaler that reads a native UTF-8 string, deserializes it as JSON into T using
 * camel-case property names, and releases the native buffer through JobProcessorCaller.FreeIntPtr.
 * Only the native-to-managed direction is supported, and GetInstance hands out a new instance for
 * each request.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DesktopClient.Service.JobProcessor.Marshallers;

internal class MarshallerFromNative<T> : ICustomMarshaler
{
    readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver()
    };

    public IntPtr MarshalManagedToNative(object ManagedObj) => throw new NotSupportedException();

    public object MarshalNativeToManaged(IntPtr pNativeData) => JsonConvert.DeserializeObject<T>(Marshal.PtrToStringUTF8(pNativeData), _jsonSerializerSettings);

    public void CleanUpNativeData(IntPtr pNativeData) => JobProcessorCaller.FreeIntPtr(pNativeData);

    public void CleanUpManagedData(object ManagedObj)
    {
    }

    public int GetNativeDataSize() => -1;
    
    public static ICustomMarshaler GetInstance(string cookie) => new MarshallerFromNative<T>();
}
