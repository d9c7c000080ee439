/*
 * Holds one named text constant, so callers do not repeat the literal.
 */
namespace CalviVel.Models
{
    public static class TransactionHallCodes
    {
        public const string HALL_STAGE = "HALL_STAGE";
    }
}
