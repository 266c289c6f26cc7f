/*
 * Helpers for the RDP integration. They split and build redirected-drive strings of the form
 * "[name]path", and turn native error codes into typed connect errors or readable names. Codes are
 * decoded by ErrorInfo into a class and a type, and the type is checked against the matching enum
 * before being cast.
 */
using System;
using AppKit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Rdp.Native;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class RDPHelper
    {
        /// <summary>
        /// Enum.IsDefined throws when the value's type differs from the enum's underlying type, so
        /// TEnum must be backed by uint.
        /// </summary>
        private static bool TryGetErrorValue<TEnum>(uint value, out TEnum result) where TEnum : struct, Enum
        {
            if (Enum.IsDefined(typeof(TEnum), value))
            {
                result = (TEnum)(object)value;
                return true;
            }
            result = default;
            return false;
        }

        /// <summary>
        /// "[Docs]/Users/me" gives ("Docs", "/Users/me"). A string without a leading '[' or without
        /// a closing ']' comes back unchanged with an empty id, and "[]x" gives ("", "x").
        /// </summary>
        public static (string driveId, string name) ExtractRedirectedDriveComponents(this string redirectedDrive)
        {
            var driveId = string.Empty;
            var name = redirectedDrive;
            if (name.StartsWith("["))
            {
                var bracketIndex = name.IndexOf(']');
                if (bracketIndex > 0)
                {
                    driveId = name.Substring(1, bracketIndex - 1);
                    name = name.Substring(bracketIndex + 1, name.Length - bracketIndex - 1);
                }
            }
            return (driveId, name);
        }

        public static string GenerateRedirectedDriveString(string name, string path)
        {
            // Inverse of ExtractRedirectedDriveComponents: an empty name yields the bare path, and
            // a null path becomes empty.
            return string.IsNullOrEmpty(name) ? path.NullToEmpty() : $"[{name}]{path.NullToEmpty()}";
        }

        public static NativeRdp.ConnectErrors GetConnectError(int code)
        {
            var errorInfo = ErrorInfo.FromErrorCode((uint)code);

            if (!TryGetErrorValue(errorInfo.Type, out NativeRdp.ConnectErrors result))
            {
                // Types that ConnectErrors does not define map to the sentinel value -1.
                return unchecked((NativeRdp.ConnectErrors)(-1));
            }

            return result;
        }

        public static string GetErrorInfo(int code)
        {
            var errorInfo = ErrorInfo.FromErrorCode((uint)code);
            // The raw code is appended as eight uppercase hex digits; code 10 prints as
            // "(0x0000000A)".
            return $"{GetErrorName(errorInfo.Class, errorInfo.Type)} (0x{code:X8})";
        }

        private static string GetErrorName(NativeRdp.ErrorClass errorClass, uint errorCode)
        {

            // Only the Info and Connect classes have name tables. Any other class, or a type
            // missing from the table, yields the localized unknown-error text.
            var enumType = errorClass == NativeRdp.ErrorClass.Info ? typeof(NativeRdp.InfoErrors) : errorClass == NativeRdp.ErrorClass.Connect ? typeof(NativeRdp.ConnectErrors) : null;
            if (enumType == null || !Enum.IsDefined(enumType, errorCode))
            {
                return MsgResources.UnknownError;
            }

            return Enum.GetName(enumType, errorCode);
        }
    }
}
