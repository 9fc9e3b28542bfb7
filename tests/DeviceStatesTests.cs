/*
 * Tests how DeviceStates places its inputs in the AC, PV, load, battery and core slots, and what a
 * missing core state gives.
 */
using PelvoTia;
using Xunit;

namespace Tests
{
    public class DeviceStatesTests
    {
        [Fact]
        public void StatesFillTheSlotsInOrderAndAMissingCoreIsNotHave()
        {
            // Four states fill the first four slots in order. Safe becomes Have, Normal and
            // Comstate become NotHave, Danger becomes Warning, and the absent fifth leaves the
            // core at NotHave.
            var states = new DeviceStates(States.Safe, States.Normal, States.Danger, States.Comstate, 80, new string[4]);
            Assert.Equal(new[] { States.Have, States.NotHave, States.Warning, States.NotHave, States.NotHave },
                new[] { states.AcState, states.PvState, states.LoadState, states.BatState, states.CoreState });
            Assert.Equal(80, states.Soc);

            // A fifth state fills the core slot, and CurOrient still holds four entries without
            // being passed in.
            var five = new DeviceStates(new[] { States.Safe, States.Safe, States.Safe, States.Safe, States.Danger });
            Assert.Equal(States.Warning, five.CoreState);
            Assert.Equal(4, five.CurOrient.Length);
        }
    }
}
