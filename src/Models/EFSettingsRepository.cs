/*
 * Stores settings rows through CalviVelDbContext; each change is saved at once, and a missing row
 * is reported with false or null.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFSettingsRepository : ISettingsRepository
    {
        private CalviVelDbContext context;
        public EFSettingsRepository(CalviVelDbContext ctx)
        {
            context = ctx;
        }

        /// <summary>
        /// A live query: each enumeration reads the database again.
        /// </summary>
        public IQueryable<TblSettings> Settings => context.Settings;

        public TblSettings DeleteSetting(int settingID)
        {
            // Returns the removed setting, or null when none has that ID.
            TblSettings dbEntry = context.Settings.FirstOrDefault(s => s.ID == settingID);
            if (dbEntry != null)
            {
                context.Settings.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }

        public bool SaveSetting(TblSettings setting)
        {
            // ID 0 is an insert, refused with false when a setting with the same SettingCode
            // already exists.
            if (setting.ID == 0)
            {
                //Insert - Save
                TblSettings Find = context.Settings.FirstOrDefault(s => s.SettingCode == setting.SettingCode);
                if (Find == null)
                {
                    context.Settings.Add(setting);
                    context.SaveChanges();
                    return true;
                }
                else
                    return false;
            }
            else
            {
                //Update
                TblSettings Find = context.Settings.FirstOrDefault(s => s.ID == setting.ID);
                // An update copies code, content and remark; false when no row has the ID.
                if (Find != null)
                {
                    Find.SettingCode = setting.SettingCode;
                    Find.SettingContent = setting.SettingContent;
                    Find.SettingRemark = setting.SettingRemark;
                    context.SaveChanges();
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
