namespace CalviVel.Models
{
    public static class HallControl
    {
        public static string GetHallName(string hallCode)
        {
            throw new System.NotImplementedException();
        }
    }
}
