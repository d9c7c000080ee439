using System;
using System.Threading.Tasks;

namespace CalviVel.Models
{
    public static class HelperMethods
    {
        public static Task<Tuple<long, int, long>> CalculateGoldTrans(int id)
        {
            throw new NotImplementedException();
        }

        public static void ChotKeo(TblRoll roll, int id, Tuple<long, int, long> summary, AppUser user)
        {
            throw new NotImplementedException();
        }
    }
}
