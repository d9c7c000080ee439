namespace CalviVel.Models
{
    public static class HallControl
    {
        // The hall's display name: the stage hall by its name, any other hall by its own code.
        public static string GetHallName(string hallCode)
        {
            // Null and empty codes both give an empty name, never null.
            if (string.IsNullOrEmpty(hallCode))
            {
                return string.Empty;
            }
            return hallCode == TransactionHallCodes.HALL_STAGE ? "Sân khấu" : hallCode;
        }
    }
}
