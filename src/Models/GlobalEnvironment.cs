/*
 * A compile-time constant; code using it gets 1000 built in.
 */
namespace CalviVel.Models
{
    public static class GlobalEnvironment
    {
        public const int GLOBAL_RATIO_MONEY_TIEN = 1000;
    }
}
