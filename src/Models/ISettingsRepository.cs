/*
 * Declares query, save and delete-by-ID operations for TblSettings records.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface ISettingsRepository
    {
        IQueryable<TblSettings> Settings { get; }
        bool SaveSetting(TblSettings setting);
        TblSettings DeleteSetting(int settingID);
    }
}
