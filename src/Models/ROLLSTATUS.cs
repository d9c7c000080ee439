/*
 * Two roll status codes; HUY has the value 7, as does OldClockStatus.Canceled.
 */
namespace CalviVel.Models
{
    public enum ROLLSTATUS
    {
        CHOTKEO = 2,
        HUY = 7
    }
}
