/*
 * Three status codes with fixed, non-consecutive integer values.
 */
namespace CalviVel.Models
{
    public enum OldClockStatus
    {
        Rolling = 1,
        Rolled = 3,
        Canceled = 7
    }
}
