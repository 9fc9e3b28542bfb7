/*
 * The working mode of a UPS reading.
 */
namespace Infrastructure.Models
{
    public enum WorkingMode
    {
        Standby,
        Normal,
        OnBatt,
        OffBatt,
        Bypass,
        Fault
    }
}
