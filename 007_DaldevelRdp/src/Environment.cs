/*
 * Reads, sets and removes process environment variables through swappable delegates. Getter,
 * Setter and Unsetter start out calling libc getenv, setenv and unsetenv. Names and values are
 * converted to CString values that are disposed after each call. Assigning another delegate
 * reroutes Get, Set and Unset. If a delegate is set to null, the matching static event is used
 * instead; with neither, Get returns null and Set or Unset return false.
 */
using System;
using System.Runtime.InteropServices;
using CoreFoundation;
using Daldevel.Rdp.Native;
using Foundation;

namespace Daldevel.Rdp
{
    public static class Environment
    {
        [DllImport("libc", SetLastError = true)]
        static extern nint getenv(nint e);
        
        [DllImport("libc", SetLastError = true)]
        static extern int setenv(nint e, nint v, int o);
            
        [DllImport("libc", SetLastError = true)]
        static extern int unsetenv(nint e);
        
        public delegate string DoGet(string name);
        public delegate bool DoSet(string name, string value, bool overwrite = true);
        public delegate bool DoUnset(string name);

        public static event DoGet OnDoGetEnv;
        public static event DoSet OnDoSetEnv;
        public static event DoUnset OnDoUnsetEnv;

        /// <summary>
        /// Runs before the class is first used, so the delegates start out pointing at the
        /// libc-backed methods.
        /// </summary>
        static Environment()
        { 
            Getter = GetEnv;
            Setter = SetEnv;
            Unsetter = UnsetEnv;
        }

        public static DoGet Getter { get; set; }
        
        public static DoSet Setter { get; set; }
        
        public static DoUnset Unsetter { get; set; }

        internal static string Get(string name)
        {
            if (Getter != null)
            {
                return Getter(name);
            }
            
            return OnDoGetEnv != null ? OnDoGetEnv(name) : null;
        }
        
        internal static bool Set(string name, string value, bool overwrite = true)
        {
            if (Setter != null)
            {
                return Setter(name, value, overwrite);
            }
            
            return OnDoSetEnv != null && OnDoSetEnv(name, value, overwrite);
        }

        internal static bool Unset(string name)
        {
            if (Unsetter != null)
            {
                return Unsetter(name);
            }

            return OnDoUnsetEnv != null && OnDoUnsetEnv(name);
        }
        
        private static string GetEnv(string name)
        {
            using var nativeName = (CString)name;
            // getenv returns a pointer into the process environment, which is read here and not
            // freed.
            return getenv(nativeName).FromCString();
        }
        
        private static bool SetEnv(string name, string value, bool overwrite = true)
        {
            using var nativeName = (CString)name;
            using var nativeValue = (CString)value;
            // setenv returns 0 on success. overwrite becomes the C flag 1 or 0, and with 0 an
            // existing variable is kept while the call still reports success.
            return setenv(nativeName, nativeValue, overwrite ? 1 : 0) == 0;
        }
        
        private static bool UnsetEnv(string name)
        {
            using var nativeName = (CString)name;
            return unsetenv(nativeName) == 0;
        }
        
        private static string NetGetEnv(string name)
        {
            try
            {
                return System.Environment.GetEnvironmentVariable(name);
            }
            catch
            {
                return null;
            }
        }
        
        private static bool NetSetEnv(string name, string value, bool overwrite = true)
        {
            // Unlike the libc path, this managed path returns false when the variable exists and
            // overwrite is false.
            if (System.Environment.GetEnvironmentVariable(name) == null || overwrite)
            {
                try
                {
                    System.Environment.SetEnvironmentVariable(name, value);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            
            return false;
        }
        
        private static bool NetUnsetEnv(string name)
        {
            try
            {
                // Setting a variable to null through the .NET API removes it from the process
                // environment.
                System.Environment.SetEnvironmentVariable(name, null);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
