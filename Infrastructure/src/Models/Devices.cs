/*
 * One device name the program can switch to.
 */
namespace Infrastructure.Models
{
    public class Devices
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
