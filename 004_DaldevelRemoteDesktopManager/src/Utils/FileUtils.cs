namespace Daldevel.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Joins two parts of a path with one separator between them.
        /// </summary>
        public static string Combine(string path1, string path2, string separator)
        {
            if (string.IsNullOrEmpty(path1))
                return path2 ?? string.Empty;
            if (string.IsNullOrEmpty(path2))
                return path1;
            return path1.TrimEnd(separator.ToCharArray()) + separator + path2.TrimStart(separator.ToCharArray());
        }
    }
}
