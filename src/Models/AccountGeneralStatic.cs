/*
 * Changes a user's gold balance and logs each change as an approved gold transaction. The user is
 * read and saved through the ApplicationDbContext that the account repository exposes, and the log
 * row then goes through the transaction repository, so the balance is written before its record.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CalviVel.Models
{
    public class AccountGeneralStatic
    {
        // Transaction Type for PLAY = 0; NAP GOLD = 1, RUT GOLD = 2, BO CONG GOLD = 3, BO TRU GOLD = 4, HOAN TRA GOLD = 5, CHUYEN TIEN = 6;
        public enum TransactionGoldTypeEnum
        {
            PlayGold = 0,
            ImportGold = 1,
            WithdrawGold = 2,
            AddGold = 3,
            SubtractGold = 4,
            RefundGold = 5,
            TransferGold = 6
        }

        private IAccountGeneral accGeneralRepository;
        private IGoldTransactionRepository tranRepository;
        public AccountGeneralStatic(IAccountGeneral repoGeneral, IGoldTransactionRepository repoTran)
        {
            accGeneralRepository = repoGeneral;
            tranRepository = repoTran;
        }

        /// <summary>
        /// Both arrays are indexed by the enum's value, so their order must follow
        /// TransactionGoldTypeEnum: index 2 is RUT_GOLD for WithdrawGold.
        /// </summary>
        private static readonly string[] TypeCodes = { "PLAY", "NAP_GOLD", "RUT_GOLD", "BO_CONG_GOLD", "BO_TRU_GOLD", "HOAN_TRA_GOLD", "CHUYEN_TIEN" };
        private static readonly string[] TypeNames = { "Chơi", "Nạp Gold", "Rút Gold", "Bổ cộng Gold", "Bổ trừ Gold", "Hoàn trả Gold", "Chuyển tiền" };

        // Moves the user's gold by the amount (the type decides the direction: Play, Withdraw, Subtract and
        // Transfer take it out, the others put it in) and records the move as a gold transaction.
        public async Task Change_UserGold_With_Transaction(string userId, long gold, int type)
        {
            ApplicationDbContext db = accGeneralRepository.AccountGeneralDbContext;
            // The user must exist; First throws otherwise.
            AppUser user = db.CasinoAppUsers.First(u => u.Id == userId);
            bool takeOut = type == (int)TransactionGoldTypeEnum.PlayGold || type == (int)TransactionGoldTypeEnum.WithdrawGold
                || type == (int)TransactionGoldTypeEnum.SubtractGold || type == (int)TransactionGoldTypeEnum.TransferGold;
            // The sign of gold is ignored: type 2 with gold -500 or 500 lowers MyGolds by 500, and
            // type 1 with either raises it by 500.
            user.MyGolds += takeOut ? -Math.Abs(gold) : Math.Abs(gold);
            await db.SaveChangesAsync();

            // type must be 0 to 6 to index TypeCodes and TypeNames; the row is written as already
            // finished and approved, with the user as its creator and approver.
            tranRepository.SaveTransaction(new TblGoldTransaction
            {
                TransactionType = TypeCodes[type],
                TransactionName = TypeNames[type],
                TransactionGold = (int)Math.Abs(gold),
                TransactionStatus = 2,
                TransactionStatusName = "Approved",
                IsFinished = true,
                IsWIN = false,
                UserID = user.Id,
                UserName = user.UserName,
                UserEmail = user.Email,
                UserInGame = user.InGame,
                CreatedDate = DateTime.Now,
                CreatedUser = user.UserName,
                UpdatedDate = DateTime.Now,
                UpdatedUser = user.UserName,
                ApprovedDate = DateTime.Now,
                ApprovedUser = user.UserName,
                Remark = string.Empty
            });
        }
    }
}
