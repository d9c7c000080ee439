using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFLogTransactions : ILogTransactions
    {
        private CalsaVioDbContext context;
        public EFLogTransactions(CalsaVioDbContext ctx)
        {
            context = ctx;
        }

        public IQueryable<TblLogTransactions> TranLogs => context.LogTransactions;



        public Task UpdateRollResulWinTai(TblRoll roll)
        {
            throw new System.NotImplementedException();
        }

        public Task UpdateRollResulWinXiu(TblRoll roll)
        {
            throw new System.NotImplementedException();
        }

        public Task UpdateRollResulWinTaiKhi_ThuLinh(TblRoll roll, int win, int winType1, int winType2, int winType3, int winType4, int winType5)
        {
            throw new System.NotImplementedException();
        }

        public Task UpdateRollResulWinXiu_LamNgoc_Nhen(TblRoll roll, int win, int winType1, int winType2, int winType3)
        {
            throw new System.NotImplementedException();
        }

        public TblLogTransactions DeleteLog(int logID)
        {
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
                if (dbLog == null)
                    return false;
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
