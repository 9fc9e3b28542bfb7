/*
 * Tests the stored application settings against the database. The constructor empties the Params
 * table before each test, so IniAppParams seeds from nothing and Update finds no row unless one
 * was seeded. The Database collection keeps these tests from running alongside the other classes
 * that share that database.
 */
using Infrastructure.Models;
using Infrastructure.Services;
using Xunit;

namespace Tests
{
    [Collection("Database")]
    public class AppParamsServerTests
    {
        public AppParamsServerTests()
        {
            using (var db = new PMEntity())
            {
                db.Params.RemoveRange(db.Params);
                db.SaveChanges();
            }
        }

        [Fact]
        public void SeededParametersAreReadAndUpdated()
        {
            AppParamsServer.IniAppParams();
            var param = AppParamsServer.Retrieve();
            Assert.True(param.AutoRun && param.AutoSensePort);
            Assert.Equal("Welcome", param.DefaultModule);
            Assert.Equal("24V", param.Ep3000DefaultBatType);
            Assert.Equal(5, param.AutoSaveInterval);

            // Only the Ep3000 battery type is changed, so reading 48V back shows that Update wrote
            // the edited row.
            param.Ep3000DefaultBatType = "48V";
            AppParamsServer.Update(param);
            Assert.Equal("48V", AppParamsServer.Retrieve().Ep3000DefaultBatType);
        }

        [Fact]
        public void UpdateWithoutAStoredRowWritesNothing()
        {
            // The table was emptied in the constructor, so this Update has no row to change and
            // Retrieve still gives null.
            AppParamsServer.Update(new AppParam { DefaultModule = "Welcome" });
            Assert.Null(AppParamsServer.Retrieve());
        }
    }
}
