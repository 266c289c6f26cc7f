using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class PasswordConfiguration
    {
        public int BracketsMin { get; set; }

        public int UpperCaseMin { get; set; }

        public int LowerCaseMin { get; set; }

        public int DigitsMin { get; set; }

        public int MinusMin { get; set; }

        public int UnderlineMin { get; set; }

        public int SpaceMin { get; set; }

        public int SpecialCharMin { get; set; }

        public int HighAnsiMin { get; set; }
    }
}
