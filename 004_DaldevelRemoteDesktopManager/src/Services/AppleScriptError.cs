/*
 * Turns the error dictionary from a failed AppleScript run into typed properties. Each of the four
 * entries is copied only when its key is present and its value has the expected Foundation type.
 * Otherwise the property keeps its default: null for the two strings, zero for Number and an empty
 * range for Range. A null dictionary yields an object with every property at its default.
 */
using Foundation;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class AppleScriptError
    {
        public AppleScriptError(NSDictionary errorDictionary)
        {
            if (errorDictionary != null)
            {
                var nsMessageKey = new NSString("NSAppleScriptErrorMessage");
                if (errorDictionary.ContainsKey(nsMessageKey) && errorDictionary.ValueForKey(nsMessageKey) is NSString message)
                    this.Message = message.ToString();

                var nsBriefMessageKey = new NSString("NSAppleScriptErrorBriefMessage");
                if (errorDictionary.ContainsKey(nsBriefMessageKey) && errorDictionary.ValueForKey(nsBriefMessageKey) is NSString briefMessage)
                    this.BriefMessage = briefMessage.ToString();

                var nsNumberKey = new NSString("NSAppleScriptErrorNumber");
                if (errorDictionary.ContainsKey(nsNumberKey) && errorDictionary.ValueForKey(nsNumberKey) is NSNumber number)
                    this.Number = number.LongValue;

                var nsRangeKey = new NSString("NSAppleScriptErrorRange");
                // The range arrives boxed in an NSValue and is unboxed with RangeValue.
                if (errorDictionary.ContainsKey(nsRangeKey) && errorDictionary.ValueForKey(nsRangeKey) is NSValue value)
                    this.Range = value.RangeValue;
            }
        }

        public string? BriefMessage { get; private set; }

        public string? Message { get; private set; }

        public long Number { get; private set; }

        public NSRange Range { get; private set; }
    }
}
