/*
 * Keeps the application settings as one AppParam row in the local database. Each call opens and
 * disposes its own PMEntity context. IniAppParams seeds the defaults, Retrieve reads the first
 * row, and Update overwrites that row in place.
 */
using Infrastructure.Models;
using System;
using System.Linq;
using System.Reflection;

namespace Infrastructure.Services
{
    public static class AppParamsServer
    {
        public static AppParam DefaultParam;
        /// <summary>
        /// Adds a new row on every call with no check for an existing one, while Retrieve and
        /// Update only ever use the first row.
        /// </summary>
        public static void IniAppParams()
        {
            using (PMEntity db = new PMEntity())
            {
                db.Params.Add(new AppParam()
                {
                    AutoRun = true,
                    AutoSensePort = true,
                    DefaultModule = "Welcome",
                    Ep3000DefaultBatType = "24V",
                    AutoSaveInterval = 5
                });
                db.SaveChanges();
            }
        }
        public static AppParam Retrieve()
        {
            using (PMEntity db = new PMEntity())
            {
                return db.Params.FirstOrDefault();
            }
        }
        public static void Update(AppParam param)
        {
            using (PMEntity db = new PMEntity())
            {
                var item = db.Params.FirstOrDefault();
                if (item == null) return;

                // Every public property except Id is copied onto the tracked row so that
                // SaveChanges writes it. Id is matched ignoring case.
                var pi = param.GetType().GetProperties();
                foreach (var p in pi)
                {
                    if (!string.Equals(p.Name, nameof(item.Id), StringComparison.OrdinalIgnoreCase))
                    {
                        p.SetValue(item, p.GetValue(param, null), null);
                    }
                }
                db.SaveChanges();
            }
        }
    }
}
