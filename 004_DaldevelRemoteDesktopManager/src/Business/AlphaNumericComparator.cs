using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Compares texts with their runs of digits as numbers: "Server 2" comes before "Server 10".
    /// </summary>
    public static class AlphaNumericComparator
    {
        public static int Compare(string a, string b, CultureInfo culture)
        {
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int startA = i, startB = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string numberA = a.Substring(startA, i - startA).TrimStart('0');
                    string numberB = b.Substring(startB, j - startB).TrimStart('0');
                    int result = numberA.Length != numberB.Length ? numberA.Length.CompareTo(numberB.Length) : string.CompareOrdinal(numberA, numberB);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    int startA = i, startB = j;
                    while (i < a.Length && !char.IsDigit(a[i])) i++;
                    while (j < b.Length && !char.IsDigit(b[j])) j++;
                    int result = string.Compare(a.Substring(startA, i - startA), b.Substring(startB, j - startB), culture, CompareOptions.IgnoreCase);
                    if (result != 0)
                    {
                        return result;
                    }
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
