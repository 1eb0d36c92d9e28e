/*
 * Declares the managed bindings to the native JobProcessor library and the callback type the
 * library calls back through. Every import uses the cdecl convention and returns a
 * JobProcessorResponse that a custom marshaler builds from native memory. Structured arguments go
 * through a second custom marshaler that converts them to native memory. Start hands the library a
 * CreateJobDelegate that native code later calls with a CreateJob and that returns a
 * ReceiveJobResponse.
 */
using System;
using System.Runtime.InteropServices;
using DesktopClient.Service.JobProcessor.JobReleaser;
using DesktopClient.Service.JobProcessor.JobSender;
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Service.JobProcessor
{
    /// <summary>
    /// Must stay cdecl to match how native code invokes the pointer. A delegate passed as a
    /// function pointer has to stay referenced from managed code for as long as native code may
    /// call it, or the garbage collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerToNative")]
    public delegate ReceiveJobResponse CreateJobDelegate(
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerFromNative`1[DesktopClient.Service.JobProcessor.Models.CreateJob]")] CreateJob createJob);

    /// <summary>
    /// Interface that maps ReceiveJobParams to a ReceiveJobResponse.
    /// </summary>
    public interface IJobReceiver
    {
		ReceiveJobResponse ReceiveJob(ReceiveJobParams createJobParams);
	}

    internal static class JobProcessorCaller
    {
		/// <summary>
		/// Resolved by the runtime's native library probing, for example JobProcessor.dll on
		/// Windows or libJobProcessor.so on Linux.
		/// </summary>
		private const string JobProcessorLib = "JobProcessor";

		/// <summary>
		/// The path is passed as a null-terminated UTF-8 string, so non-ASCII characters reach
		/// native code as their UTF-8 bytes.
		/// </summary>
		[DllImport(
			JobProcessorLib, EntryPoint = "ParseJob",
			CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerFromNative`1[DesktopClient.Service.JobProcessor.Models.JobProcessorResponse]")]
		public static extern JobProcessorResponse ParseJob([MarshalAs(UnmanagedType.LPUTF8Str)]string jobPath);

		[DllImport(
			JobProcessorLib, EntryPoint = "SendJob",
			CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerFromNative`1[DesktopClient.Service.JobProcessor.Models.JobProcessorResponse]")]
		public static extern JobProcessorResponse SendJob([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerToNative")]JobSenderParams jobSenderParams);

		[DllImport(
			JobProcessorLib, EntryPoint = "ReleaseJob",
			CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerFromNative`1[DesktopClient.Service.JobProcessor.Models.JobProcessorResponse]")]
		public static extern JobProcessorResponse ReleaseJob([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerToNative")]JobReleaserParams jobReleaserParams);


		/// <summary>
		/// Sends JobProcessorDynamicOptions to native code through the same to-native marshaler
		/// that SendJob and ReleaseJob use.
		/// </summary>
		[DllImport(
			JobProcessorLib, EntryPoint = "Configure",
			CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerFromNative`1[DesktopClient.Service.JobProcessor.Models.JobProcessorResponse]")]
		public static extern JobProcessorResponse Configure([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerToNative")] JobProcessorDynamicOptions jobProcessorOptions);

		/// <summary>
		/// Takes the start options and the managed callback together, so the callback is registered
		/// in the same call that starts the library.
		/// </summary>
		[DllImport(
			JobProcessorLib, EntryPoint = "Start",
			CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerFromNative`1[DesktopClient.Service.JobProcessor.Models.JobProcessorResponse]")]
		public static extern JobProcessorResponse Start(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerToNative")]JobProcessorStartOptions startParams,
			[MarshalAs(UnmanagedType.FunctionPtr)] CreateJobDelegate createJobCallback);

		/// <summary>
		/// Takes no arguments; the only result is the marshaled response.
		/// </summary>
		[DllImport(
			JobProcessorLib, EntryPoint = "Stop",
			CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "DesktopClient.Service.JobProcessor.Marshallers.MarshallerFromNative`1[DesktopClient.Service.JobProcessor.Models.JobProcessorResponse]")]
		public static extern JobProcessorResponse Stop();


        /// <summary>
        /// Binds the export named FreeNativeString. It takes a raw pointer and returns nothing, so
        /// no custom marshaling applies.
        /// </summary>
        [DllImport(JobProcessorLib, EntryPoint = "FreeNativeString", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FreeIntPtr(IntPtr ptr);
	}
}
