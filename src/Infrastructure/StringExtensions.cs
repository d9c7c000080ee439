namespace CalviVel.Infrastructure
{
    public static class StringExtensions
    {
        // The text without the character given (null stays null).
        public static string Filtering(this string value, char removed)
        {
            // Removes every occurrence, e.g. "1,234,5".Filtering(',') gives "12345".
            return value?.Replace(removed.ToString(), string.Empty);
        }
    }
}
