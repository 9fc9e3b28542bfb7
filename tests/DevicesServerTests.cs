/*
 * Seeds the device list into an emptied Devices table and checks its six names and the module that
 * each name maps to. It then checks that IsCurLebriy accepts only the module set as current.
 */
using System.Linq;
using Infrastructure.Models;
using Infrastructure.Services;
using Xunit;

namespace Tests
{
    [Collection("Database")]
    public class DevicesServerTests
    {
        [Fact]
        public void SeededDevicesAreListedAndEachHasItsModule()
        {
            using (var db = new PMEntity())
            {
                db.Devices.RemoveRange(db.Devices);
                db.SaveChanges();
            }
            DevicesServer.IniDevices();

            var names = new DevicesServer().Retrieve();
            // Both lists are sorted by device name, so each module lines up with its device.
            // Ep3000Pro maps to Ep3000, PH18/PH30-RS485 maps to Rs485, and every other device maps
            // to its own name.
            Assert.Equal(new[] { "Ep2000Pro", "Ep3000Pro", "PH1000", "PH1100", "PH18/PH30-RS485", "Pv2000Pro" }, names.OrderBy(n => n));
            Assert.Equal(new[] { "Ep2000Pro", "Ep3000", "PH1000", "PH1100", "Rs485", "Pv2000Pro" },
                names.OrderBy(n => n).Select(ModuleServices.GetModuleName));
        }

        [Fact]
        public void OnlyTheCurrentModuleIsAccepted()
        {
            // CurrentModule is static state that the shell also sets, so the test sets it before
            // asking.
            ModuleServices.CurrentModule = ModuleServices.GetModuleName("Ep3000Pro");
            Assert.True(ModuleServices.IsCurLebriy("Ep3000"));
            Assert.False(ModuleServices.IsCurLebriy("Pv2000Pro"));
        }
    }
}
