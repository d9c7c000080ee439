/*
 * Admin pages for gold-profit summaries, the opening balance and the lifecycle of rolls, as one
 * part of a partial controller. Profit and player totals are read from the profit repository, and
 * the opening balance is kept in the setting row coded FIRST_BALANCE. Rolls are created,
 * cancelled, shown and closed through the roll repository, alongside the single clock row coded
 * CLC. Transaction sums for the open roll are computed on every request rather than stored. Every
 * action ends by rendering a view, returning JSON or redirecting with a TempData type ("OK"/"NG")
 * and message that the target page can show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using CalviVel.Models;
using CalviVel.Models.ViewModels;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        /// <summary>
        /// The antiforgery filter checks only unsafe HTTP methods, so on GET actions like this one
        /// it does not validate a token.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public IActionResult SumAccountProfit()
        {
            // Today's figure sums every profit row of today's local date, negative ones included,
            // unlike the day groups below, which keep only positive rows.
            var todayProfit = accProfitRepository.Profits
                .Where(p => p.CreatedDate.Date == DateTime.Now.Date)
                .Sum(p => p.ProfitGold);

            // Grouping by calendar date gives one bucket per day, e.g. rows of 100 and 50 on one
            // day form a single bucket with 2 records and 150 gold.
            var sumG = accProfitRepository.Profits
                .Where(p=>p.ProfitGold>0)
                .GroupBy(x => x.CreatedDate.Date);

            // This is a deferred query, so the Sum and the foreach below each enumerate it and
            // rerun the grouping.
            var sum = sumG
                .Select(x => new {Day = x.Key.Date, TotalRecords = x.Count(), TotalGold = x.Sum(p => p.ProfitGold)})
                .OrderByDescending(x=>x.Day);

            // The detail list holds the same positive-only rows as the day groups, newest first.
            var tempModel = accProfitRepository.Profits.Where(x => x.ProfitGold > 0).OrderByDescending(x => x.CreatedDate);

            ProfitViewModel model = new ProfitViewModel
            {
                Today_Profit = todayProfit,
                Details = tempModel
            };

            // First throws if no setting row has this code, and Convert.ToInt32 throws if the
            // trimmed content is not an integer.
            model.First_Balance =
                Convert.ToInt32(settingRepository.Settings.First(s => s.SettingCode.Equals("FIRST_BALANCE"))
                    .SettingContent.Trim());

            // Days of 150 and 200 with an opening balance of 1000 give a total of 1350; today's
            // negative rows do not reduce it.
            model.Total_Profit = sum.Sum(x => x.TotalGold) + model.First_Balance;

            // The day groups are copied into view-model objects, keeping newest-first order.
            model.Profits=new List<DayProfitViewModel>();
            foreach (var @item in sum)
            {
                    model.Profits.Add(new DayProfitViewModel()
                    {
                        Day = item.Day,
                        TotalRecords = item.TotalRecords,
                        TotalGold = item.TotalGold
                    });
            }

            return View(model);
        }

        /// <summary>
        /// Each player value is negated for display, so a stored -500 is shown as 500.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> SumAccountGeneral()
        {
            var players = await accProfitRepository.GetTotalGrandPlayers();
            var list = players.Select(x => new { Nickname = x.Key, Total = -x.Value });

            return View(list);
        }

        /// <summary>
        /// The server gold figure goes to the view exactly as the repository returns it.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> SumServerGolds()
        {
            var server = await accProfitRepository.GetTotalServerGolds();

            return View(server);
        }

        /// <summary>
        /// The setting's remark field holds the balance date as text, and both values are trimmed
        /// before display.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public IActionResult SumFirstBalance()
        {
            var fb = settingRepository.Settings.First(s => s.SettingCode.Equals("FIRST_BALANCE"));
            int firstBalance = Convert.ToInt32(fb.SettingContent.Trim());              

            return View(new FirstBalance
            {
                Init_Balance = firstBalance,
                Init_Balance_Date = fb.SettingRemark.Trim()
            });
        }

        /// <summary>
        /// Only SuperAdmins and Admins may change the opening balance, while Moderators may only
        /// view it.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult UpdateFirstBalance(int sys_first_balance, string sys_first_date)
        {
            // If the model state is invalid, nothing is saved and the redirect carries no message.
            if (ModelState.IsValid)
            {
                var _fb_statusDB =
                    settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("FIRST_BALANCE"));

                // This action does not create a missing FIRST_BALANCE row; it reports an error
                // instead.
                if (_fb_statusDB == null)
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Thiết lập số dư đầu kỳ không tồn tại.";
                    return RedirectToAction("SumFirstBalance", "AdminLTE");
                }

                _fb_statusDB.SettingContent = sys_first_balance.ToString();
                // A null date is stored as an empty remark, so SumFirstBalance can later Trim it
                // without failing.
                _fb_statusDB.SettingRemark = (sys_first_date ?? "").Trim();

                if (settingRepository.SaveSetting(_fb_statusDB))
                {
                    TempData["type"] = "OK";
                    TempData["message"] = "Cập nhật số dư đầu kỳ thành công.";
                }
                else
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Có lỗi xảy ra trong quá trình thao tác. Liên lạc quản trị viên.";
                }
            }

            return RedirectToAction("SumFirstBalance", "AdminLTE");
        }

        /// <summary>
        /// The Roller role is allowed here in addition to the summary roles.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public IActionResult RollManager()
        {

            // SuperAdmins see every roll, cancelled ones included, while other roles get only
            // rolls that are not Canceled.
            if (User.IsInRole("SuperAdmins"))
            {
                var rollsSAD = rollRepository.Rolls
                    .OrderByDescending(r => r.CreatedDate);
                return View(rollsSAD);
            }

            var rolls = rollRepository.Rolls
                .Where(r => r.RollStatus != (int)OldClockStatus.Canceled) //not canceled rolls
                .OrderByDescending(r => r.CreatedDate);

            return View(rolls);
            
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public IActionResult CreateRoll()
        {
            return View();
        }

        /// <summary>
        /// This creates a Rolling roll without touching the clock, unlike CreateNewRoll, and it
        /// redirects to RollingControl even on invalid input or a failed save.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public IActionResult CreateRoll(CreateRollModel model)
        {
            if (ModelState.IsValid)
            {
                AppUser user = CurrentUserOnly();

                TblRoll tbl = new TblRoll();

                // RollID 0 marks a new row, and the totals and TAI_XIU result start empty or zero.
                tbl.RollID = 0;
                tbl.RollStatus = (int)OldClockStatus.Rolling;
                tbl.TAI_XIU = string.Empty;
                tbl.Total_TAI = 0;
                tbl.Total_XIU = 0;
                tbl.Total_Nguoi_Dat_TAI = 0;
                tbl.Total_Nguoi_Dat_XIU = 0;
                tbl.Started_Time = DateTime.Now;
                // Finished_Time starts equal to Started_Time.
                tbl.Finished_Time = tbl.Started_Time;
                tbl.CreatedUser = user.Id;
                tbl.CreatedUserName = user.UserName;
                tbl.CreatedDate = DateTime.Now;
                // The ChotKeo and Updated audit fields are filled with the creator and the current
                // time from the start.
                tbl.ChotKeoUser = user.Id;
                tbl.ChotKeoUserName = user.UserName;
                tbl.ChotKeoDate = DateTime.Now;
                tbl.UpdatedUser = user.Id;
                tbl.UpdatedUserName = user.UserName;
                tbl.UpdatedDate = DateTime.Now;

                if (rollRepository.SaveRoll(tbl))
                {
                    TempData["type"] = "OK";
                    // The message reads tbl.RollID after SaveRoll, so it shows whatever id
                    // SaveRoll leaves on the object.
                    TempData["message"] = $"Đã tạo vòng quay {tbl.RollID} thành công.";
                }
                else
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Đã có lỗi xảy ra trong quá trình thao tác. Làm lại hoặc liên hệ quản trị.";
                }
            }

            return RedirectToAction("RollingControl", "AdminLTE");
        }

        /// <summary>
        /// Builds the same Rolling roll as CreateRoll, then points the CLC clock at it and marks
        /// the clock running.
        /// </summary>
        private int CreateNewRoll()
        {
            AppUser user = CurrentUserOnly();

            TblRoll tbl = new TblRoll();

            tbl.RollID = 0;
            tbl.RollStatus = (int)OldClockStatus.Rolling;
            tbl.TAI_XIU = string.Empty;
            tbl.Total_TAI = 0;
            tbl.Total_XIU = 0;
            tbl.Total_Nguoi_Dat_TAI = 0;
            tbl.Total_Nguoi_Dat_XIU = 0;
            tbl.Started_Time = DateTime.Now;
            tbl.Finished_Time = tbl.Started_Time;
            tbl.CreatedUser = user.Id;
            tbl.CreatedUserName = user.UserName;
            tbl.CreatedDate = DateTime.Now;
            tbl.ChotKeoUser = user.Id;
            tbl.ChotKeoUserName = user.UserName;
            tbl.ChotKeoDate = DateTime.Now;
            tbl.UpdatedUser = user.Id;
            tbl.UpdatedUserName = user.UserName;
            tbl.UpdatedDate = DateTime.Now;

            // The value returned by CreateRoll is used as the new roll id, both for the clock and
            // as this method's result.
            int i = rollRepository.CreateRoll(tbl);

            //Update Clock
            TblClock clock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));
            // The clock update happens after the roll insert so that CURRENT_ROLL_ID refers to a
            // stored roll; First throws if no CLC clock exists.
            clock.CURRENT_ROLL_ID = i;
            clock.IS_RUNNING = true;
            clockRepository.UpdateClock(clock);

            return i;
        }

        /// <summary>
        /// A JSON variant for script callers: it returns Status "OK" or "NG" with a message instead
        /// of redirecting.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public IActionResult CreateRollJson()
        {
            AppUser user = CurrentUserOnly();

            TblRoll tbl = new TblRoll();

            tbl.RollID = 0;
            tbl.RollStatus = (int)OldClockStatus.Rolling;
            tbl.TAI_XIU = string.Empty;
            tbl.Total_TAI = 0;
            tbl.Total_XIU = 0;
            tbl.Total_Nguoi_Dat_TAI = 0;
            tbl.Total_Nguoi_Dat_XIU = 0;
            tbl.Started_Time = DateTime.Now;
            tbl.Finished_Time = tbl.Started_Time;
            tbl.CreatedUser = user.Id;
            tbl.CreatedUserName = user.UserName;
            tbl.CreatedDate = DateTime.Now;
            tbl.ChotKeoUser = user.Id;
            tbl.ChotKeoUserName = user.UserName;
            tbl.ChotKeoDate = DateTime.Now;
            tbl.UpdatedUser = user.Id;
            tbl.UpdatedUserName = user.UserName;
            tbl.UpdatedDate = DateTime.Now;

            // A positive return from CreateRoll counts as success, and only then is
            // UpdateClockAlone called.
            if (rollRepository.CreateRoll(tbl) > 0)
            {
                UpdateClockAlone();
                return Json(new { Status = "OK", Message = "Đã tạo roll mới thành công." });
            }

            return Json(new { Status = "NG", Message = "Đã xảy ra lỗi." });
        }

        /// <summary>
        /// Cancelling only sets the status, so the roll stays in storage and is hidden from
        /// non-SuperAdmins in RollManager.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public IActionResult CancelRoll(int id)
        {
            TblRoll rollDb = rollRepository.Rolls.FirstOrDefault(r => r.RollID == id);
            if (rollDb != null)
            {
                rollDb.RollStatus = (int)OldClockStatus.Canceled;
                // A failed save reports the same text as the not-found case.
                if (!rollRepository.SaveRoll(rollDb))
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Vòng quay không tồn tại. Thực hiện lại hoặc liên hệ quản trị.";
                    return RedirectToAction("RollManager", "AdminLTE");
                }
                TempData["type"] = "OK";
                TempData["message"] = $"Đã hủy vòng quay {id} thành công.";
            }
            else
            {
                TempData["type"] = "NG";
                TempData["message"] = "Vòng quay không tồn tại. Thực hiện lại hoặc liên hệ quản trị.";
            }

            return RedirectToAction("RollManager", "AdminLTE");
        }

        /// <summary>
        /// Read-only view of the open roll, meaning the first roll whose status is Rolling or
        /// CHOTKEO, compared as ints across two enums.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public IActionResult RollingDetail()
        {
            // There is no ordering, so if several rolls match, which one is returned depends on
            // the data store.
            var dbEntry = rollRepository.Rolls.Where(r => r.RollStatus == (int)OldClockStatus.Rolling||r.RollStatus==(int)ROLLSTATUS.CHOTKEO)
                .FirstOrDefault();

            // CurrentRollID comes from the clock and is shown separately, so it can differ from
            // the roll found above.
            TblClock clock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));

            string rd_note = settingRepository.Settings.First(s => s.SettingCode.Equals("ROLLING_DETAIL_NOTE"))
                .SettingContent;

            if (dbEntry != null)
            {
                // Only positive transactions of this roll count, and they are split by type
                // DAT_TAI or DAT_XIU into the two totals.
                var trans_roll = tranRepository.Transactions.Where(t => t.RollID == dbEntry.RollID && t.TransactionGold>0);

                RollingViewModel vm = new RollingViewModel()
                {
                    CurentRoll = dbEntry,
                    CurrentRollID = clock.CURRENT_ROLL_ID,
                    RD_Note = rd_note,
                    TotalTai = trans_roll.Where(t => t.TransactionType.Equals("DAT_TAI")).Sum(t => t.TransactionGold),
                    TotalXiu = trans_roll.Where(t => t.TransactionType.Equals("DAT_XIU")).Sum(t => t.TransactionGold)
                };

                return View(vm);
            }

            // With no open roll, the view gets an empty TblRoll and zero totals, so it still
            // renders.
            RollingViewModel vm1 = new RollingViewModel()
            {
                CurentRoll = new TblRoll(),
                CurrentRollID = clock.CURRENT_ROLL_ID,
                RD_Note = rd_note,
                TotalTai = 0,
                TotalXiu = 0
            };

            return View(vm1);
        }

        /// <summary>
        /// Same open-roll lookup and totals as RollingDetail, plus the clock's timer setting,
        /// replay flag and stream setting for the control page.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public IActionResult RollingControl()
        {
            var dbEntry = rollRepository.Rolls.Where(r => r.RollStatus == (int)OldClockStatus.Rolling||r.RollStatus==(int)ROLLSTATUS.CHOTKEO)
                .FirstOrDefault();

            TblClock clock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));

            var web_stream = settingRepository.Settings.First(s => s.SettingCode.Equals("LIVE_STREAM"));


            if (dbEntry != null)
            {
                var trans_roll = tranRepository.Transactions.Where(t => t.RollID == dbEntry.RollID && t.TransactionGold>0);

                RollingControlModel vm = new RollingControlModel()
                {
                    CurentRoll = dbEntry,
                    CurrentRollID = clock.CURRENT_ROLL_ID,
                    TimeSet = clock.TIME_SET,
                    Replay = clock.HAVE_REPLAY ? 1 : 0,
                    WebStream = web_stream.SettingContent.Trim(),
                    TotalTai = trans_roll.Where(t => t.TransactionType.Equals("DAT_TAI")).Sum(t => t.TransactionGold),
                    TotalXiu = trans_roll.Where(t => t.TransactionType.Equals("DAT_XIU")).Sum(t => t.TransactionGold)
                };

                return View(vm);
            }

            RollingControlModel vm1 = new RollingControlModel()
            {
                CurentRoll = new TblRoll(),
                CurrentRollID = clock.CURRENT_ROLL_ID,
                TimeSet = clock.TIME_SET,
                Replay = clock.HAVE_REPLAY ? 1 : 0,
                WebStream = web_stream.SettingContent.Trim(),
                TotalTai = 0,
                TotalXiu = 0
            };

            return View(vm1);
        }

        /// <summary>
        /// Closes a roll: it computes its gold summary, then hands the roll, summary and current
        /// user to HelperMethods.ChotKeo.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> RollChotKeo(int id)
        {
            TblRoll rollDb = rollRepository.Rolls.FirstOrDefault(r => r.RollID == id);
            if (rollDb != null)
            {
                var summary = await HelperMethods.CalculateGoldTrans(id);
                // Only an Item2 of 1 from CalculateGoldTrans counts as success; any other value
                // leaves the roll unchanged and reports an error.
                if (summary.Item2 == 1)
                {
                    // The same id is passed to ChotKeo alongside the loaded roll and summary, and
                    // its own outcome is not checked before OK is reported.
                    HelperMethods.ChotKeo(rollDb,id, summary, CurrentUserOnly());
                    TempData["type"] = "OK";
                    TempData["message"] = $"Vòng quay {id} đã hoàn thành";
                }
                else
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Không thể chốt kèo. Đã xảy ra lỗi trong quá trình chạy thuật toán.<br>Liên hệ nhà cung cấp phần mềm để kiểm tra.";
                }
            }
            else
            {
                TempData["type"] = "NG";
                TempData["message"] = "Vòng quay không tồn tại. Liên hệ quản trị.";
            }

            return RedirectToAction("RollManager", "AdminLTE");
        }
    }
}
