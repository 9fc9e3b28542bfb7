/*
 * Declares an empty state class that has only a parameterless constructor.
 */
using PelvoTia;



namespace Ep3000.Model
{
    public class Ep3000UpsStates
    {
        public Ep3000UpsStates()
        {
        }
    }
}
