/*
 * Keeps a static linked list of on-screen windows, built from the dictionaries that
 * NativeHelper.GetWindowInfo returns, and uses it to check whether a window is present and to
 * cycle focus between windows. Refresh clears and rebuilds List, and both IsWindowPresent and
 * SendFocusPreviousWindow call it first, so List matches the screen at the time of the call. List
 * keeps the order of the native array. A window is brought forward by an AppleScript sent through
 * System Events, using the window's application name and title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AppKit;
using CoreGraphics;
using Daldevel.NativeHelper;
using Daldevel.RemoteDesktopManager.Kernel;
using Foundation;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class WindowManager
	{
		/// <summary>
		/// When built by AddWindow, Handle is IntPtr.Zero, IsVisible is true and ClassName holds
		/// the application name.
		/// </summary>
		public class WindowInfo
		{
			public WindowInfo(string title, IntPtr handle, string className, bool isVisible, WinTypeEnum winType)
			{
				Title = title;
				Handle = handle;
				ClassName = className;
				IsVisible = isVisible;
				WinType = winType;
			}
			public string ClassName { get; set; }
			public IntPtr Handle { get; set; }
			public bool IsVisible { get; set; }
			public string Title { get; set; }
			public WinTypeEnum WinType { get; set; }
			public int OwnerPID { get; set; }
			public enum WinTypeEnum
			{
				Normal,
				Explorer
			}
		}

		/// <summary>
		/// Keys read from each native window dictionary in AddWindow.
		/// </summary>
		private static readonly NSString ApplicationName = new NSString("applicationName");
		private static readonly NSString OwnerPID = new NSString("ownerPID");
		private static readonly NSString WindowName = new NSString("windowName");

        static WindowManager()
        {
			List = new LinkedList<WindowInfo>();
        }

		public static LinkedList<WindowInfo> List { get; set; }

		/// <summary>
		/// Matching ignores case by upper-casing the title, name and filter, but the regex runs
		/// against the upper-cased title, so a lower-case literal pattern cannot match. For
		/// example, the title "Remote - Host1" matches name "host". An empty name matches any
		/// visible window.
		/// </summary>
		public static bool IsWindowPresent(String name, String filter = null, string regex = null)
		{
			Refresh();
			foreach (WindowInfo windowInfo in List)
			{
				string upperTitle = windowInfo.Title.ToUpper();
				bool doesRegexMatch = String.IsNullOrEmpty(regex) || Regex.IsMatch(upperTitle, regex);
				if (windowInfo.IsVisible && upperTitle.Contains(name.ToUpper()) && doesRegexMatch)
				{
					if (String.IsNullOrEmpty(filter) || upperTitle.Contains(filter.ToUpper()))
					{
						return true;
					}
				}
			}
			return false;
		}

		private static bool GetWindowHandle(IntPtr windowHandle, ArrayList windowHandles)
		{
			windowHandles.Add(windowHandle);
			return true;
		}

		public static bool ForceForegroundWindow(WindowInfo windowInfo)
		{ 
			// The script has two statements: raise the named window of the named process, then
			// activate the application.
			var script = string.Format(@"
                tell application ""System Events"" to tell process ""{0}"" to perform action ""AXRaise"" of window ""{1}""{2} tell application ""{0}"" to activate", windowInfo.ClassName.Escape(), windowInfo.Title.Escape(), Environment.NewLine);  // Environment.NewLine is important when mixing Single line double-quoted shell string and Double-quoted AppleScript
			var appleScript = new NSAppleScript(script);
            appleScript.ExecuteAndReturnError(out var error);

            // On failure the full error is logged, only the brief message is shown to the user,
            // and false is returned.
            if (error != null)
            {
				LogManager.LogError(error.ToString());
                UIService.ShowErrorMessage(error.ValueForKey(new NSString("NSAppleScriptErrorBriefMessage")).ToString());
				return false;
            }

			return true;
		}

		public static void Refresh()
		{
			// Clearing first keeps entries from piling up across refreshes.
			List.Clear();

			foreach (NSDictionary win in GetAllWindows())
				AddWindow(win);
		}

		internal static bool SendFocusPreviousWindow()
		{
			// Get current active application
            var activeApplication = NSWorkspace.SharedWorkspace.FrontmostApplication;
			
			Refresh();
			// FirstOrDefault yields null when the frontmost application owns no listed window, and
			// Find(null) then returns null because AddWindow never adds null entries.
			var current = List.Find(List.FirstOrDefault(x => x.OwnerPID == activeApplication.ProcessIdentifier));
            if (current != null)
            {
				WindowInfo windowInfo;
				// Stepping back wraps around. With [A, B, C], current A gives C and current B
				// gives A. If there is only one window, it is raised again.
				if (current == List.First)
                {
					windowInfo = List.Last.Value;
                }
                else
                {
					windowInfo = current.Previous.Value;
                }

				return ForceForegroundWindow(windowInfo);
			}
			return false;
		}

		private static void AddWindow(NSDictionary window)
		{
			NSObject windowName = window.ValueForKey(WindowName);
			// Entries without a windowName are skipped. The ownerPID cast expects an NSNumber to
			// be present.
			if (windowName != null)
			{
				var info = new WindowInfo(windowName.ToString(), IntPtr.Zero, window.ValueForKey(ApplicationName).ToString(), true, WindowInfo.WinTypeEnum.Normal)
				{
					OwnerPID = ((NSNumber)window.ValueForKey(OwnerPID)).Int32Value
				};
				List.AddLast(info);
			}
		}

		private static ArrayList GetAllWindows()
		{
			return new ArrayList(NSArray.ArrayFromHandle<NSDictionary>(NativeHelper.NativeHelper.GetWindowInfo().Handle));
		}
	}
}
