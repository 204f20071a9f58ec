namespace RiseUtils
{
    public static class StringExtensions
    {
        /// <summary>
        /// True when value occurs in s, ignoring letter case.
        /// </summary>
        public static bool ContainsIgnoreCase(this string s, string value)
        {
            return s.IndexOf(value, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
