/*
 * What a device view model is doing: no search yet, searching a port, waiting with auto-run off,
 * or reading the device.
 */
namespace Infrastructure.Models
{
    public enum AppWorkStates
    {
        Senseless,
        Sensing,
        Watting,
        Working
    }
}
