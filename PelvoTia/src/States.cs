/*
 * The state of one element of the diagram. DeviceAmbitus draws Have, NotHave and Warning; the
 * other names are the ones the view models use for the same three looks.
 */
namespace PelvoTia
{
    public enum States
    {
        Have,
        NotHave,
        Warning,
        Safe = Have,
        Normal = NotHave,
        Danger = Warning,
        Comstate = NotHave,
        NonConnected = NotHave
    }
}
