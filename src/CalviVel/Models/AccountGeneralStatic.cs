using System;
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

        public Task Change_UserGold_With_Transaction(string userId, long gold, int type)
        {
            throw new NotImplementedException();
        }
    }
}
