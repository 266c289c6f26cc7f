#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Foundation;
using CoreFoundation;
using ObjCRuntime;
using System.Reflection;

#pragma warning disable 414, 649, 169, 219 // 414: private field assigned but not used; 649: field never assigned to; 169: field is never used; 219: variable is assigned but its value is never used

namespace Daldevel.FreeRDP.Wrapper {
	/// <summary>Provides a raised exception from objc to managed code</summary>
	public class RdpIpcException : System.Exception
	{
		readonly Foundation.NSException nativeException;

		public RdpIpcException(Foundation.NSException nativeException)
		{
			this.nativeException = nativeException;
		}

		public override string Message
		{
			get {
				return $"{nativeException.Name}: {nativeException.Reason}";
			}
		}

		public string? NativeStacktrace
		{
			get {
				if (nativeException.CallStackSymbols == null || nativeException.CallStackSymbols.Length < 1) {
					return string.Empty;
				}
				return string.Join("\n", nativeException.CallStackSymbols);	
			}
		}

		public override string? StackTrace
		{
			get {
				return base.StackTrace + "\n\n\nNative stacktrace:\n\n" + NativeStacktrace;
			}
		}
	} // class RdpIpcException

	[Register ("ServerCredential")]
	public class ServerCredential : NSObject
	{
		string? domain;

		string? password;

		string? serverHostname;

		string? username;

		public ServerCredential(string hostName, string? domain, string userName, string password)
		{
			ServerHostname = hostName;
			Domain = domain;
			Username = userName;
			Password = password;
		}

		[Export ("serverHostname")]
		public string? ServerHostname
		{
			[DynamicDependency("callback_108_Daldevel_FreeRDP_Wrapper_ServerCredential_get_ServerHostname", typeof (__Registrar_Callbacks__))]
			get {
				return serverHostname;
			}

			[DynamicDependency("callback_109_Daldevel_FreeRDP_Wrapper_ServerCredential_set_ServerHostname", typeof (__Registrar_Callbacks__))]
			set {
				WillChangeValue ("serverHostname");
				serverHostname = value;
				DidChangeValue ("serverHostname");
			}
		}

		[Export ("username")]
		public string? Username
		{
			[DynamicDependency("callback_110_Daldevel_FreeRDP_Wrapper_ServerCredential_get_Username", typeof (__Registrar_Callbacks__))]
			get {
				return username;
			}

			[DynamicDependency("callback_111_Daldevel_FreeRDP_Wrapper_ServerCredential_set_Username", typeof (__Registrar_Callbacks__))]
			set {
				WillChangeValue ("username");
				username = value;
				DidChangeValue ("username");
			}
		}

		[Export ("password")]
		public string? Password
		{
			[DynamicDependency("callback_112_Daldevel_FreeRDP_Wrapper_ServerCredential_get_Password", typeof (__Registrar_Callbacks__))]
			get {
				return password;
			}

			[DynamicDependency("callback_113_Daldevel_FreeRDP_Wrapper_ServerCredential_set_Password", typeof (__Registrar_Callbacks__))]
			set {
				WillChangeValue ("password");
				password = value;
				DidChangeValue ("password");
			}
		}

		[Export ("domain")]
		public string? Domain
		{
			[DynamicDependency("callback_114_Daldevel_FreeRDP_Wrapper_ServerCredential_get_Domain", typeof (__Registrar_Callbacks__))]
			get {
				return domain;
			}

			[DynamicDependency("callback_115_Daldevel_FreeRDP_Wrapper_ServerCredential_set_Domain", typeof (__Registrar_Callbacks__))]
			set {
				WillChangeValue ("domain");
				domain = value;
				DidChangeValue ("domain");
			}
		}

		internal sealed class __Registrar_Callbacks__ // This class has no base class.
		{
			[UnmanagedCallersOnly (EntryPoint = "callback_108_Daldevel_FreeRDP_Wrapper_ServerCredential_get_ServerHostname")]
			public static unsafe NativeHandle callback_108_Daldevel_FreeRDP_Wrapper_ServerCredential_get_ServerHostname (IntPtr pobj, IntPtr sel, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerCredential> (pobj, sel, typeof (ServerCredential).GetMethod ("get_ServerHostname", new Type [] {})!.MethodHandle, true)!;
					return CFString.CreateNative (__this.ServerHostname);
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
					return default;
				}
			}

			[UnmanagedCallersOnly (EntryPoint = "callback_109_Daldevel_FreeRDP_Wrapper_ServerCredential_set_ServerHostname")]
			public static unsafe void callback_109_Daldevel_FreeRDP_Wrapper_ServerCredential_set_ServerHostname (IntPtr pobj, IntPtr sel, NativeHandle p0, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerCredential> (pobj, sel, typeof (ServerCredential).GetMethod ("set_ServerHostname", new Type [] { typeof (string) })!.MethodHandle, true)!;
					__this.ServerHostname = CFString.FromHandle(p0);
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
				}
			}

			[UnmanagedCallersOnly (EntryPoint = "callback_110_Daldevel_FreeRDP_Wrapper_ServerCredential_get_Username")]
			public static unsafe NativeHandle callback_110_Daldevel_FreeRDP_Wrapper_ServerCredential_get_Username (IntPtr pobj, IntPtr sel, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerCredential> (pobj, sel, typeof (ServerCredential).GetMethod ("get_Username", new Type [] {})!.MethodHandle, true)!;
					return CFString.CreateNative (__this.Username);
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
					return default;
				}
			}

			[UnmanagedCallersOnly (EntryPoint = "callback_111_Daldevel_FreeRDP_Wrapper_ServerCredential_set_Username")]
			public static unsafe void callback_111_Daldevel_FreeRDP_Wrapper_ServerCredential_set_Username (IntPtr pobj, IntPtr sel, NativeHandle p0, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerCredential> (pobj, sel, typeof (ServerCredential).GetMethod ("set_Username", new Type [] { typeof (string) })!.MethodHandle, true)!;
					__this.Username = CFString.FromHandle(p0);
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
				}
			}

			[UnmanagedCallersOnly (EntryPoint = "callback_112_Daldevel_FreeRDP_Wrapper_ServerCredential_get_Password")]
			public static unsafe NativeHandle callback_112_Daldevel_FreeRDP_Wrapper_ServerCredential_get_Password (IntPtr pobj, IntPtr sel, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerCredential> (pobj, sel, typeof (ServerCredential).GetMethod ("get_Password", new Type [] {})!.MethodHandle, true)!;
					return CFString.CreateNative (__this.Password);
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
					return default;
				}
			}

			[UnmanagedCallersOnly (EntryPoint = "callback_113_Daldevel_FreeRDP_Wrapper_ServerCredential_set_Password")]
			public static unsafe void callback_113_Daldevel_FreeRDP_Wrapper_ServerCredential_set_Password (IntPtr pobj, IntPtr sel, NativeHandle p0, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerCredential> (pobj, sel, typeof (ServerCredential).GetMethod ("set_Password", new Type [] { typeof (string) })!.MethodHandle, true)!;
					__this.Password = CFString.FromHandle(p0);
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
				}
			}

			[UnmanagedCallersOnly (EntryPoint = "callback_114_Daldevel_FreeRDP_Wrapper_ServerCredential_get_Domain")]
			public static unsafe NativeHandle callback_114_Daldevel_FreeRDP_Wrapper_ServerCredential_get_Domain (IntPtr pobj, IntPtr sel, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerCredential> (pobj, sel, typeof (ServerCredential).GetMethod ("get_Domain", new Type [] {})!.MethodHandle, true)!;
					return CFString.CreateNative (__this.Domain);
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
					return default;
				}
			}

			[UnmanagedCallersOnly (EntryPoint = "callback_115_Daldevel_FreeRDP_Wrapper_ServerCredential_set_Domain")]
			public static unsafe void callback_115_Daldevel_FreeRDP_Wrapper_ServerCredential_set_Domain (IntPtr pobj, IntPtr sel, NativeHandle p0, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerCredential> (pobj, sel, typeof (ServerCredential).GetMethod ("set_Domain", new Type [] { typeof (string) })!.MethodHandle, true)!;
					__this.Domain = CFString.FromHandle(p0);
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
				}
			}
		} /* class __Registrar_Callbacks__ */
	}

	[Register ("ServerDrive")]
	public class ServerDrive : NSObject
	{
		string name;

		string path;

		public ServerDrive(string name, string path)
		{
			Name = name;
			Path = path;
		}

		[Export ("name")]
		string Name
		{
			[DynamicDependency("callback_116_Daldevel_FreeRDP_Wrapper_ServerDrive_get_Name", typeof (__Registrar_Callbacks__))]
			get {
				return name;
			}

			[DynamicDependency("callback_117_Daldevel_FreeRDP_Wrapper_ServerDrive_set_Name", typeof (__Registrar_Callbacks__))]
			set {
				WillChangeValue ("name");
				name = value;
				DidChangeValue ("name");
			}
		}

		[Export ("path")]
		string Path
		{
			[DynamicDependency("callback_118_Daldevel_FreeRDP_Wrapper_ServerDrive_get_Path", typeof (__Registrar_Callbacks__))]
			get {
				return path;
			}

			[DynamicDependency("callback_119_Daldevel_FreeRDP_Wrapper_ServerDrive_set_Path", typeof (__Registrar_Callbacks__))]
			set {
				WillChangeValue ("path");
				path = value;
				DidChangeValue ("path");
			}
		}

		internal sealed class __Registrar_Callbacks__ // This class has no base class.
		{
			[UnmanagedCallersOnly (EntryPoint = "callback_116_Daldevel_FreeRDP_Wrapper_ServerDrive_get_Name")]
			public static unsafe NativeHandle callback_116_Daldevel_FreeRDP_Wrapper_ServerDrive_get_Name (IntPtr pobj, IntPtr sel, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerDrive> (pobj, sel, typeof (ServerDrive).GetMethod ("get_Name", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type [] {}, null)!.MethodHandle, true)!;
					return CFString.CreateNative (__this.Name);
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
					return default;
				}
			}

			[UnmanagedCallersOnly (EntryPoint = "callback_117_Daldevel_FreeRDP_Wrapper_ServerDrive_set_Name")]
			public static unsafe void callback_117_Daldevel_FreeRDP_Wrapper_ServerDrive_set_Name (IntPtr pobj, IntPtr sel, NativeHandle p0, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerDrive> (pobj, sel, typeof (ServerDrive).GetMethod ("set_Name", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type [] { typeof (string) }, null)!.MethodHandle, true)!;
					__this.Name = CFString.FromHandle(p0)!;
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
				}
			}

			[UnmanagedCallersOnly (EntryPoint = "callback_118_Daldevel_FreeRDP_Wrapper_ServerDrive_get_Path")]
			public static unsafe NativeHandle callback_118_Daldevel_FreeRDP_Wrapper_ServerDrive_get_Path (IntPtr pobj, IntPtr sel, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerDrive> (pobj, sel, typeof (ServerDrive).GetMethod ("get_Path", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type [] {}, null)!.MethodHandle, true)!;
					return CFString.CreateNative (__this.Path);
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
					return default;
				}
			}

			[UnmanagedCallersOnly (EntryPoint = "callback_119_Daldevel_FreeRDP_Wrapper_ServerDrive_set_Path")]
			public static unsafe void callback_119_Daldevel_FreeRDP_Wrapper_ServerDrive_set_Path (IntPtr pobj, IntPtr sel, NativeHandle p0, IntPtr* exception_gchandle)
			{
				try {
					var __this = Runtime.GetNSObject<ServerDrive> (pobj, sel, typeof (ServerDrive).GetMethod ("set_Path", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type [] { typeof (string) }, null)!.MethodHandle, true)!;
					__this.Path = CFString.FromHandle(p0)!;
				} catch (System.Exception __ex) {
					*exception_gchandle = Runtime.AllocGCHandle (__ex);
				}
			}
		} /* class __Registrar_Callbacks__ */
	}
} /* namespace Daldevel.FreeRDP.Wrapper */

namespace ObjCRuntime {
	public sealed partial class __Registrar__ : IManagedRegistrar
	{
		static nint LookupUnmanagedFunctionImpl (string symbol, int id)
		{
			// The lookup is split into several methods, one per group of ten ids.
			switch (id / 10) {
			case 0:
			default:
				return LookupUnmanagedFunction_2_2__0_9__ (symbol, id);
			case 1:
				return LookupUnmanagedFunction_2_2__10_19__ (symbol, id);
			case 2:
				return LookupUnmanagedFunction_2_2__20_29__ (symbol, id);
			case 3:
				return LookupUnmanagedFunction_2_2__30_39__ (symbol, id);
			case 4:
				return LookupUnmanagedFunction_2_2__40_49__ (symbol, id);
			case 5:
				return LookupUnmanagedFunction_2_2__50_59__ (symbol, id);
			case 6:
				return LookupUnmanagedFunction_2_2__60_69__ (symbol, id);
			case 7:
				return LookupUnmanagedFunction_2_2__70_79__ (symbol, id);
			case 8:
				return LookupUnmanagedFunction_2_2__80_89__ (symbol, id);
			case 9:
				return LookupUnmanagedFunction_2_2__90_92__ (symbol, id);
			}
		}

		nint IManagedRegistrar.LookupUnmanagedFunction (string symbol, int id) => LookupUnmanagedFunctionImpl (symbol, id);

		RuntimeTypeHandle IManagedRegistrar.LookupType (uint id)
		{
			switch (id) {
				case 0:
				default:
					return typeof (Daldevel.FreeRDP.Wrapper.FreeRDPClientProtocol).TypeHandle;
				case 1: return typeof (Daldevel.FreeRDP.Wrapper.FreeRDPClientWrapper).TypeHandle;
				case 2: return typeof (Daldevel.FreeRDP.Wrapper.ModernFreeRDPClientWrapper).TypeHandle;
				case 3: return typeof (Daldevel.FreeRDP.Wrapper.ModernFreeRDPProtocol).TypeHandle;
				case 4: return typeof (Daldevel.FreeRDP.Wrapper.ModernRDMClientWrapper).TypeHandle;
				case 5: return typeof (Daldevel.FreeRDP.Wrapper.ModernRDMProtocol).TypeHandle;
				case 6: return typeof (Daldevel.FreeRDP.Wrapper.ServerCredential).TypeHandle;
				case 7: return typeof (Daldevel.FreeRDP.Wrapper.ServerDrive).TypeHandle;
			}
		}

		uint IManagedRegistrar.LookupTypeId (RuntimeTypeHandle handle)
		{
			if (handle.Equals (typeof (Daldevel.FreeRDP.Wrapper.FreeRDPClientProtocol).TypeHandle)) return 0;
			if (handle.Equals (typeof (Daldevel.FreeRDP.Wrapper.FreeRDPClientWrapper).TypeHandle)) return 1;
			if (handle.Equals (typeof (Daldevel.FreeRDP.Wrapper.ModernFreeRDPClientWrapper).TypeHandle)) return 2;
			if (handle.Equals (typeof (Daldevel.FreeRDP.Wrapper.ModernFreeRDPProtocol).TypeHandle)) return 3;
			if (handle.Equals (typeof (Daldevel.FreeRDP.Wrapper.ModernRDMClientWrapper).TypeHandle)) return 4;
			if (handle.Equals (typeof (Daldevel.FreeRDP.Wrapper.ModernRDMProtocol).TypeHandle)) return 5;
			if (handle.Equals (typeof (Daldevel.FreeRDP.Wrapper.ServerCredential).TypeHandle)) return 6;
			if (handle.Equals (typeof (Daldevel.FreeRDP.Wrapper.ServerDrive).TypeHandle)) return 7;
			return UInt32.MaxValue;
		}

		void IManagedRegistrar.RegisterWrapperTypes (Dictionary<RuntimeTypeHandle, RuntimeTypeHandle> type)
		{
		}

		INativeObject? IManagedRegistrar.ConstructNSObject(RuntimeTypeHandle typeHandle, NativeHandle nativeHandle) {
			if (typeHandle.Equals (typeof (Daldevel.FreeRDP.Wrapper.FreeRDPClientWrapper).TypeHandle))
				return new Daldevel.FreeRDP.Wrapper.FreeRDPClientWrapper ((IntPtr) nativeHandle);
			if (typeHandle.Equals (typeof (Daldevel.FreeRDP.Wrapper.ModernFreeRDPClientWrapper).TypeHandle))
				return new Daldevel.FreeRDP.Wrapper.ModernFreeRDPClientWrapper ((IntPtr) nativeHandle);
			if (typeHandle.Equals (typeof (Daldevel.FreeRDP.Wrapper.ModernRDMClientWrapper).TypeHandle))
				return new Daldevel.FreeRDP.Wrapper.ModernRDMClientWrapper ((IntPtr) nativeHandle);
			if (typeHandle.Equals (typeof (Daldevel.FreeRDP.Wrapper.FreeRDPClientProtocol).TypeHandle))
				return new Daldevel.FreeRDP.Wrapper.FreeRDPClientProtocol ((IntPtr) nativeHandle);
			if (typeHandle.Equals (typeof (Daldevel.FreeRDP.Wrapper.ModernFreeRDPProtocol).TypeHandle))
				return new Daldevel.FreeRDP.Wrapper.ModernFreeRDPProtocol ((IntPtr) nativeHandle);
			if (typeHandle.Equals (typeof (Daldevel.FreeRDP.Wrapper.ModernRDMProtocol).TypeHandle))
				return new Daldevel.FreeRDP.Wrapper.ModernRDMProtocol ((IntPtr) nativeHandle);
			return null;
		}

		INativeObject? IManagedRegistrar.ConstructINativeObject(RuntimeTypeHandle typeHandle, NativeHandle nativeHandle, bool owns) {
			return null;
		}
	} /* class __Registrar__ */
} /* namespace ObjCRuntime */
