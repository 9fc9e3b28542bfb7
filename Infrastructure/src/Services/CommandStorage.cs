/*
 * Hands data from a dialog to the device's view model: the EP2000 Pro frame waiting to be sent,
 * the settings the read-in dialog started from and the values it read in.
 */
namespace Infrastructure.Services
{
    public static class CommandStorage
    {
        public static string Ep2000Pro;
        public static string[] Ep2000ChangedData;
        public static string[] Ep2000ReadinData;
    }
}
