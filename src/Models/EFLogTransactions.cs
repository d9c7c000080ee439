/*
 * Keeps transaction logs and settles rolls for the side "TAI" or "XIU". Log CRUD uses only the
 * main database context. Four public entry points choose the winning side and result image, then
 * call SettleRoll. SettleRoll reads bets and player accounts through the application context, and
 * claims, reopens or finalises the roll through the main context. Only the two-context constructor
 * sets appContext, which settling needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFLogTransactions : ILogTransactions
    {
        private CalviVelDbContext context;
        /// <summary>
        /// Sets only the main context, which is enough for the log CRUD methods but not for
        /// settling rolls.
        /// </summary>
        public EFLogTransactions(CalviVelDbContext ctx)
        {
            context = ctx;
        }

        private ApplicationDbContext appContext;
        /// <summary>
        /// Chains to the one-context constructor for the main context, then adds the application
        /// context used for bets and users.
        /// </summary>
        public EFLogTransactions(CalviVelDbContext ctx, ApplicationDbContext appCtx) : this(ctx)
        {
            appContext = appCtx;
        }

        public IQueryable<TblLogTransactions> TranLogs => context.LogTransactions;



        public Task UpdateRollResulWinTai(TblRoll roll)
        {
            // A "TAI" win keeps the roll's current RS_IMG as the result image.
            return SettleRoll(roll, "TAI", roll.RS_IMG);
        }

        public Task UpdateRollResulWinXiu(TblRoll roll)
        {
            // A "XIU" win keeps the roll's current RS_IMG as the result image.
            return SettleRoll(roll, "XIU", roll.RS_IMG);
        }

        // win names the mascot: 2 Thú Linh (linhvat_gau), else Khỉ (linhvat_khi).
        public Task UpdateRollResulWinTaiKhi_ThuLinh(TblRoll roll, int win, int winType1, int winType2, int winType3, int winType4, int winType5)
        {
            // Only win changes what is stored here: win 2 stores the gau1 path, while any other
            // value, such as 1 or 3, stores the khi1 path.
            return SettleRoll(roll, "TAI", win == 2 ? @"\User\linhvat\linhvat_gau1.png" : @"\User\linhvat\linhvat_khi1.png");
        }

        // win names the mascot: 2 Nhện (linhvat_nhen), else Lâm Ngọc (linhvat_no).
        public Task UpdateRollResulWinXiu_LamNgoc_Nhen(TblRoll roll, int win, int winType1, int winType2, int winType3)
        {
            // Settles for "XIU": win 2 stores the nhen1 path, while any other value stores the no1
            // path.
            return SettleRoll(roll, "XIU", win == 2 ? @"\User\linhvat\linhvat_nhen1.png" : @"\User\linhvat\linhvat_no1.png");
        }

        // Settles a roll whose betting is closed as the Finish* actions do: a winner with a role extension gets
        // bet * (2 - PercentReturn / 100) and the rest is profit; a loser's GoldLost grows; every settled bet is logged,
        // with its player, in one save. The roll is claimed in one statement first (of two requests only one settles it);
        // while a winner has no role extension the roll goes back to its closed status unsettled, to be finished again.
        private async Task SettleRoll(TblRoll roll, string taiXiu, string rsImg)
        {
            // The conditional update changes the status only while the database still shows
            // CHOTKEO, and returns the number of rows it changed. A result of 0 means another
            // caller claimed the roll first, so this call returns without touching any bet. The
            // in-memory status test before it skips rolls the caller already holds as not closed.
            if (roll.RollStatus != (int)ROLLSTATUS.CHOTKEO || await context.Rolls.Where(r => r.RollID == roll.RollID && r.RollStatus == (int)ROLLSTATUS.CHOTKEO)
                    .ExecuteUpdateAsync(s => s.SetProperty(r => r.RollStatus, (int)OldClockStatus.Rolled)) == 0)
            {
                return;
            }
            // winType is the transaction type that wins: settling "XIU" makes DAT_XIU bets winners
            // and DAT_TAI bets losers. side is the tag used in each log remark.
            string winType = taiXiu == "TAI" ? "DAT_TAI" : "DAT_XIU";
            string side = taiXiu == "TAI" ? "[TÀI]" : "[XỈU]";
            // Only unfinished bets of this roll, placed between its start and finish times, are
            // settled, oldest first. Bets finished by an earlier pass are filtered out, so a
            // second pass settles just the remainder and pays nobody twice.
            List<TblGoldTransaction> bets = await appContext.TblGoldTransactions.Where(t => t.RollID == roll.RollID
                    && t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && !t.IsFinished
                    && (t.TransactionType == "DAT_TAI" || t.TransactionType == "DAT_XIU"))
                .OrderBy(t => t.CreatedDate).ToListAsync();
            foreach (TblGoldTransaction t in bets)
            {
                // FirstAsync throws if the bet's user is missing. Bets handled before it remain
                // saved, because each bet is saved on its own.
                AppUser user = await appContext.Users.FirstAsync(u => u.Id == t.UserID);
                // GoldAfterPlay takes the balance before any payout from this bet is added.
                TblLogTransactions log = new TblLogTransactions
                {
                    UserID = user.Id, UserName = user.UserName, UserInGame = user.InGame, UserEmail = user.Email,
                    PlayType = t.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu",
                    GoldPlay = t.TransactionGold, GoldAfterPlay = user.MyGolds,
                    RollID = roll.RollID, RollStartedTime = roll.Started_Time, RollFinishedTime = roll.Finished_Time,
                    CreatedTime = DateTime.Now, PlayedTime = t.CreatedDate, GotTime = DateTime.Now
                };
                if (t.TransactionType == winType)
                {
                    // The rate comes from a role extension joined from the user's roles in
                    // CasinoRoleExtends. FirstOrDefaultAsync takes one match, with no ordering
                    // applied.
                    AspNetRolesExtend extend = await (from ur in appContext.UserRoles
                                                      join e in appContext.CasinoRoleExtends on ur.RoleId equals e.RoleId
                                                      where ur.UserId == t.UserID
                                                      select e).FirstOrDefaultAsync();
                    if (extend == null)
                    {
                        // Skipping leaves this bet's IsFinished false, which the check after the
                        // loop uses to reopen the roll.
                        continue;
                    }
                    // Truncation drops any fraction of gold before the int cast; for example,
                    // 1949.5 becomes 1949.
                    int goldGet = (int)Math.Truncate(t.TransactionGold * (2 - extend.PercentReturn / 100));
                    // Only the payout is added here; this method never subtracts the stake from
                    // MyGolds.
                    user.MyGolds += goldGet;
                    log.ResultType = "Thắng";
                    log.GoldGet = goldGet;
                    log.Remark = string.Format("{0} - Đã thắng và nhận về {1} Gold từ Roll {2}", side, goldGet, roll.RollID);
                    // The house keeps twice the stake minus the payout; for example, a payout of
                    // 1950 on a 1000 bet records 2 * 1000 - 1950 = 50.
                    appContext.AccountProfits.Add(new TblAccountProfit
                    {
                        ProfitGold = 2 * t.TransactionGold - goldGet, ProfitType = t.TransactionType,
                        UserID = t.UserID, UserName = t.UserName, UserInGame = t.UserInGame, UserEmail = t.UserEmail,
                        RollID = t.RollID, CreatedDate = DateTime.Now, UpdatedDate = DateTime.Now
                    });
                }
                else
                {
                    // A loss only raises the GoldLost tally; MyGolds is not reduced here.
                    user.GoldLost += t.TransactionGold;
                    log.ResultType = "Thua";
                    log.Remark = string.Format("{0} - Đã thua {1} Gold từ Roll {2}", side, t.TransactionGold, roll.RollID);
                }
                // A fresh ConcurrencyStamp is set on the user for every settled bet, win or loss.
                user.ConcurrencyStamp = Guid.NewGuid().ToString();
                // Read after any payout, so for a loss GoldAfterGet equals GoldAfterPlay.
                log.GoldAfterGet = user.MyGolds;
                appContext.LogTransactions.Add(log);
                t.IsWIN = t.TransactionType == winType;
                t.IsFinished = true;
                t.UpdatedDate = DateTime.Now;
                t.UpdatedUser = roll.UpdatedUser;
                // Each save commits this bet's user balance, log, profit row and bet state
                // together.
                await appContext.SaveChangesAsync();
            }
            // An unfinished bet here can only be a skipped winner. Setting CHOTKEO again lets a
            // later call claim the roll and, through the IsFinished filter, settle only the bets
            // still open.
            if (bets.Any(t => !t.IsFinished))
            {
                await context.Rolls.Where(r => r.RollID == roll.RollID).ExecuteUpdateAsync(s => s.SetProperty(r => r.RollStatus, (int)ROLLSTATUS.CHOTKEO));
                return;
            }

            // The result is stored only once every bet is settled.
            roll.TAI_XIU = taiXiu;
            roll.RollStatus = (int)OldClockStatus.Rolled;
            roll.RS_IMG = rsImg;
            roll.UpdatedDate = DateTime.Now;
            // Update marks all of the roll's properties as modified, so every field of the passed
            // object is written, not just the four set above. This includes RollStatus, which the
            // claim already set in the database.
            context.Rolls.Update(roll);
            await context.SaveChangesAsync();
        }

        public TblLogTransactions DeleteLog(int logID)
        {
            // Returns the removed log, or null without saving when logID matches nothing.
            TblLogTransactions dbLog = context.LogTransactions.FirstOrDefault(l => l.ID == logID);
            if (dbLog != null)
            {
                context.LogTransactions.Remove(dbLog);
                context.SaveChanges();
                return dbLog;
            }
            return null;
        }

        public bool SaveLog(TblLogTransactions log)
        {
            // ID 0 inserts the log as given; any other ID overwrites the stored log with that ID.
            if (log.ID == 0)
            {
                //Insert - Save
                var entity = context.LogTransactions.Add(log).Entity;

                if (entity != null)
                {
                    context.SaveChanges();
                    return true;
                }
                else
                    return false;
            }
            else
            {
                //Update
                TblLogTransactions dbLog = (from r in context.LogTransactions
                                         where r.ID == log.ID
                                         select r).FirstOrDefault();
                // An unknown ID returns false and nothing is saved.
                if (dbLog == null)
                    return false;
                // Every field but ID is copied from log.
                dbLog.UserID = log.UserID;
                dbLog.UserName = log.UserName;
                dbLog.UserInGame = log.UserInGame;
                dbLog.UserEmail = log.UserEmail;
                dbLog.PlayType = log.PlayType;
                dbLog.ResultType = log.ResultType;
                dbLog.GoldPlay = log.GoldPlay;
                dbLog.GoldGet = log.GoldGet;
                dbLog.GoldAfterPlay = log.GoldAfterPlay;
                dbLog.GoldAfterGet = log.GoldAfterGet;
                dbLog.RollID = log.RollID;
                dbLog.RollStartedTime = log.RollStartedTime;
                dbLog.RollFinishedTime = log.RollFinishedTime;
                dbLog.CreatedTime = log.CreatedTime;
                dbLog.PlayedTime = log.PlayedTime;
                dbLog.GotTime = log.GotTime;
                dbLog.Remark = log.Remark;

                // If every copied value equals the stored one, no column changes, so SaveChanges
                // returns 0 and the method reports false even though the row exists.
                if (context.SaveChanges() > 0)
                {
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
