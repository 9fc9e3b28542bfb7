/*
 * The application settings row: start-up behaviour, the module shown first, the EP3000 battery type
 * and the auto-save interval in minutes.
 */
namespace Infrastructure.Models
{
    public class AppParam
    {
        public int Id { get; set; }
        public bool AutoRun { get; set; }
        public bool AutoSensePort { get; set; }
        public string DefaultModule { get; set; }
        public string Ep3000DefaultBatType { get; set; }
        public int AutoSaveInterval { get; set; }
    }
}
