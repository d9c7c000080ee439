/*
 * Each method opens its own ApplicationDbContext over PostgreSQL and disposes of it, apart from
 * any context a caller holds. CalculateGoldTrans only reads the two sides' totals, while ChotKeo
 * claims the roll, refunds the excess and writes the roll's totals. Every bet read goes through
 * Bets, which queries the database afresh on each use.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    // Chốt kèo (closing the betting of a roll) as ChotKeo and CloseRoll do it, over the database of
    // AppSettings.SQLAdoNetConnectionString (set at start).
    public static class HelperMethods
    {
        private static ApplicationDbContext Db() => new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>()
            .UseNpgsql(AppSettings.SQLAdoNetConnectionString).Options);

        /// <summary>
        /// Open bets of one type on the roll, placed between its start time and its current
        /// in-memory Finished_Time, earliest first.
        /// </summary>
        private static IQueryable<TblGoldTransaction> Bets(ApplicationDbContext db, TblRoll roll, string type) =>
            db.TblGoldTransactions.Where(t => t.RollID == roll.RollID && t.CreatedDate >= roll.Started_Time
                && t.CreatedDate <= roll.Finished_Time && t.TransactionType == type && !t.IsFinished).OrderBy(t => t.CreatedDate);

        // (sum of Tài bets, 1, sum of Xỉu bets) of a roll taking bets; Item2 is 0 when there is no such roll.
        public static async Task<Tuple<long, int, long>> CalculateGoldTrans(int id)
        {
            using (ApplicationDbContext db = Db())
            {
                TblRoll roll = await db.Rolls.FirstOrDefaultAsync(r => r.RollID == id);
                // A roll that has moved past Rolling also yields zeros, so a closed roll is not
                // totalled again.
                if (roll == null || roll.RollStatus != (int)OldClockStatus.Rolling)
                {
                    return Tuple.Create(0L, 0, 0L);
                }
                // Set on the loaded copy only, so the sums count bets up to now; nothing is saved.
                roll.Finished_Time = DateTime.Now;
                // The long cast keeps the sum from overflowing int: two bets of 2,000,000,000
                // total 4,000,000,000.
                long tai = await Bets(db, roll, "DAT_TAI").SumAsync(t => (long)t.TransactionGold);
                long xiu = await Bets(db, roll, "DAT_XIU").SumAsync(t => (long)t.TransactionGold);
                return Tuple.Create(tai, 1, xiu);
            }
        }

        // The roll stops taking bets first, in one statement (of two requests only one goes on); then the larger side's
        // bets, latest first past the smaller side's sum, get their excess back, both sides summed over the same bets.
        public static void ChotKeo(TblRoll roll, int id, Tuple<long, int, long> summary, AppUser user)
        {
            using (ApplicationDbContext db = Db())
            {
                // Zero rows changed means no roll with this id is still Rolling, for example
                // because a parallel request closed it; nothing else is done then.
                if (db.Rolls.Where(r => r.RollID == roll.RollID && r.RollStatus == (int)OldClockStatus.Rolling).ExecuteUpdate(s => s.SetProperty(r => r.RollStatus, (int)ROLLSTATUS.CHOTKEO)) == 0)
                {
                    return;
                }
                roll.Finished_Time = DateTime.Now;
                long sumTai = Bets(db, roll, "DAT_TAI").Sum(t => (long)t.TransactionGold), sumXiu = Bets(db, roll, "DAT_XIU").Sum(t => (long)t.TransactionGold);
                // Equal sides, both empty included, need no refund.
                if (sumTai != sumXiu)
                {
                    long smaller = Math.Min(sumTai, sumXiu);
                    // Trace: Xỉu 60, Tài bets 30, 20 and 50 in time order. sumCur goes 30, 50,
                    // 100; only the third reaches 60, gets 100 − 60 = 40 back and keeps 10, so Tài
                    // totals 60. A bet landing exactly on 60 gets 0 back but still logs a row.
                    long sumCur = 0, sendExtra = smaller;
                    foreach (TblGoldTransaction t in Bets(db, roll, sumTai > sumXiu ? "DAT_TAI" : "DAT_XIU").ToList())
                    {
                        sumCur += t.TransactionGold;
                        if (sumCur >= smaller && !t.IsFinished)
                        {
                            int gold2Up = (int)(sumCur - sendExtra);
                            AppUser u = db.Users.First(x => x.Id == t.UserID);
                            long moneyUp = u.MyGolds;
                            u.MyGolds += gold2Up;
                            // Identity uses ConcurrencyStamp as a concurrency token, so a later
                            // save of this user from a copy read earlier fails instead of undoing
                            // the refund.
                            u.ConcurrencyStamp = Guid.NewGuid().ToString();
                            // GoldAfterPlay holds the balance before the refund, and GoldAfterGet
                            // the balance after it.
                            db.LogTransactions.Add(new TblLogTransactions
                            {
                                UserID = u.Id, UserName = u.UserName, UserInGame = u.InGame, UserEmail = u.Email,
                                PlayType = t.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu",
                                ResultType = "Trả lại",
                                GoldPlay = t.TransactionGold, GoldGet = gold2Up, GoldAfterPlay = moneyUp, GoldAfterGet = u.MyGolds,
                                RollID = roll.RollID, RollStartedTime = roll.Started_Time, RollFinishedTime = roll.Finished_Time,
                                CreatedTime = DateTime.Now, PlayedTime = t.CreatedDate, GotTime = DateTime.Now,
                                Remark = string.Format((sumTai > sumXiu ? "[TÀI > XỈU]" : "[XỈU > TÀI]")
                                    + " - Đã nhận về {0} Gold từ Roll {1} và Số Gold đặt cược còn lại là {2} Gold",
                                    gold2Up, roll.RollID, t.TransactionGold - gold2Up)
                            });
                            t.IsWIN = false;
                            // The bet stays unfinished, so the totals below still read it, at its
                            // trimmed amount.
                            t.TransactionGold = t.TransactionGold - gold2Up;
                            t.UpdatedDate = DateTime.Now;
                            t.UpdatedUser = user.Id;
                            // Marks the gold up to this bet as handled, so the next bet's refund
                            // is only its own amount.
                            sendExtra = sumCur;
                        }
                    }
                    db.SaveChanges();
                }

                // Matches the status already set in the database, because Update below writes
                // every column of this caller's object, RollStatus included.
                roll.RollStatus = (int)ROLLSTATUS.CHOTKEO;
                roll.Finished_Time = DateTime.Now;
                roll.Duration_Time = Convert.ToInt32((roll.Finished_Time - roll.Started_Time).TotalSeconds);
                // Read after the save, so the totals count trimmed amounts; a bet trimmed to 0
                // still counts its user below.
                roll.Total_TAI = Bets(db, roll, "DAT_TAI").Sum(t => (long)t.TransactionGold);
                roll.Total_XIU = Bets(db, roll, "DAT_XIU").Sum(t => (long)t.TransactionGold);
                roll.Total_Nguoi_Dat_TAI = Bets(db, roll, "DAT_TAI").Select(t => t.UserID).Distinct().Count();
                roll.Total_Nguoi_Dat_XIU = Bets(db, roll, "DAT_XIU").Select(t => t.UserID).Distinct().Count();
                roll.ChotKeoDate = DateTime.Now;
                roll.ChotKeoUser = user.Id;
                roll.ChotKeoUserName = user.UserName;
                db.Rolls.Update(roll);
                db.SaveChanges();
            }
        }
    }
}
