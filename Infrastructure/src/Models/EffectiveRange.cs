/*
 * One choice of a setting list: the device kind, the setting's name, the value shown and its Id,
 * which is the code written to the device.
 */
namespace Infrastructure.Models
{
    public class EffectiveRange
    {
        public int Id { get; set; }
        public string Kind { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
