/*
 * Reads and seeds the device names stored in the Devices table. Each call uses its own PMEntity
 * context.
 */
using Infrastructure.Models;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure.Services
{
    public class DevicesServer
    {

        /// <summary>
        /// Returns the names in the order the query yields them, or an empty list when the table
        /// has no rows.
        /// </summary>
        public List<string> Retrieve()
        {
            List<string> listDevices = new List<string>();
            using (PMEntity db = new PMEntity())
            {

                foreach (var name in db.Devices.Select(s => s.Name))
                {
                    listDevices.Add(name);
                }

            }
            return listDevices;


        }
        /// <summary>
        /// Adds the six device names on every call, with no check for rows that already exist.
        /// </summary>
        public static void IniDevices()
        {
            using (PMEntity db = new PMEntity())
            {
                db.Devices.Add(new Devices() { Name = "Ep2000Pro" });
                db.Devices.Add(new Devices() { Name = "Ep3000Pro" });
                db.Devices.Add(new Devices() { Name = "PH18/PH30-RS485" });
                db.Devices.Add(new Devices() { Name = "PH1000" });
                db.Devices.Add(new Devices() { Name = "Pv2000Pro" });
                db.Devices.Add(new Devices() { Name = "PH1100" });

                db.SaveChanges();
            }
        }
    }
}
