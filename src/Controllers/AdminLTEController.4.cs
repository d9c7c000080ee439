using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using CalviVel.Data;
using CalviVel.Models;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        public async Task<IActionResult> SyncVipAccounts()
        {
            var dt = new DataTable();
            using (var con = new SqlConnection(_ConnectionString))
            {
                string sql = "SyncVip";
                using (var cmd = new SqlCommand(sql, con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    con.Open();
                    if (con.State == ConnectionState.Open)
                    {
                        await cmd.ExecuteNonQueryAsync();
                        con.Close();
                    }
                }
            }
            TempData["type"] = "OK";
            TempData["message"] = "Đã đồng bộ Vip thành công.";
            return RedirectToAction("SyncVipAccounts", "AdminLTE");
        }
    }
}
