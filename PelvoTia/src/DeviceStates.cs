/*
 * What the diagram shows for one reading: the state of each element, the battery's charge and the
 * flows to animate. Arrays are indexed the same way in the states and in CurOrient: 0 AC (west),
 * 1 PV (north), 2 load (east), 3 battery (south), 4 the device itself (core).
 */
using System.Linq;

namespace PelvoTia
{
    public class DeviceStates
    {
        /// <summary>
        /// Every flow DeviceAmbitus can animate.
        /// </summary>
        public static readonly string[] Oriented = { "WLtoR", "NTtoB", "NBtoT", "ELtoR", "STtoB", "SBtoT" };

        public DeviceStates() : this(new States[0])
        {
        }

        public DeviceStates(States ac, States pv, States load, States bat, double? soc, string[] curOrient)
            : this(new[] { ac, pv, load, bat }, soc, curOrient)
        {
        }

        public DeviceStates(States[] states) : this(states, null, new string[4])
        {
        }

        /// <summary>
        /// A slot the array does not reach is NotHave.
        /// </summary>
        public DeviceStates(States[] states, double? soc, string[] curOrient)
        {
            var s = states.Concat(Enumerable.Repeat(States.NotHave, 5)).ToArray();
            AcState = s[0];
            PvState = s[1];
            LoadState = s[2];
            BatState = s[3];
            CoreState = s[4];
            Soc = soc;
            CurOrient = curOrient;
        }

        public States AcState { get; set; }
        public States PvState { get; set; }
        public States LoadState { get; set; }
        public States BatState { get; set; }
        public States CoreState { get; set; }

        /// <summary>
        /// Battery charge in percent; null when unknown.
        /// </summary>
        public double? Soc { get; set; }

        public string[] CurOrient { get; set; }
    }
}
