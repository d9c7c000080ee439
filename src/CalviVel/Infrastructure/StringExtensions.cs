namespace CalviVel.Infrastructure
{
    public static class StringExtensions
    {
        public static string Filtering(this string value, char keep)
        {
            throw new System.NotImplementedException();
        }
    }
}
