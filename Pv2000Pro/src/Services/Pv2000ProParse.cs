/*
 * The PV2000 Pro's fixed data: its Modbus address, the bulk-current choices, the texts of the
 * fault and alarm bits, and the diagram drawn from a reading.
 */
using Model;
using PelvoTia;

namespace Pv2000Pro.Services
{
    public static class Pv2000ProParse
    {
        /// <summary>
        /// The device's Modbus address, the one the fixed remote frames carry.
        /// </summary>
        public const int DeviceId = 0x0A;

        /// <summary>
        /// Every bulk-current choice; a 12 V bank is offered those of 10 A and more.
        /// </summary>
        public static readonly string[] BulkCurrent = { "5A", "10A", "15A", "20A", "25A", "30A" };

        /// <summary>
        /// Texts of the fault word's bits, lowest bit first.
        /// </summary>
        public static readonly string[] FaultMessages =
        {
            "Over temperature", "Battery over voltage", "Battery under voltage", "Output short circuit",
            "Output overload", "Bus voltage abnormal", "Inverter voltage abnormal", "PV over voltage"
        };

        /// <summary>
        /// Texts of the alarm word's bits, lowest bit first.
        /// </summary>
        public static readonly string[] AlarmMessages =
        {
            "Fan locked", "Battery low", "Overload", "High temperature", "PV voltage low", "Grid abnormal"
        };

        /// <summary>
        /// An element with power on it is Safe and animated toward its side of the device: grid in
        /// (WLtoR), PV in (NTtoB), load out (ELtoR), battery charging (STtoB) or discharging
        /// (SBtoT). A fault turns the device itself to Danger.
        /// </summary>
        public static DeviceStates AnimationAnalyze(Pv2000ProM device)
        {
            var states = new[] { States.Normal, States.Normal, States.Normal, States.Normal, States.Safe };
            var curOrient = new string[4];
            if (device.GridVoltage > 0)
            {
                states[0] = States.Safe;
                curOrient[0] = "WLtoR";
            }
            if (device.PvPower > 0)
            {
                states[1] = States.Safe;
                curOrient[1] = "NTtoB";
            }
            if (device.LoadPower > 0)
            {
                states[2] = States.Safe;
                curOrient[2] = "ELtoR";
            }
            if (device.BatteryVoltage > 0)
            {
                states[3] = States.Safe;
                if (device.BatteryCurrent > 0)
                    curOrient[3] = "STtoB";
                else if (device.BatteryCurrent < 0)
                    curOrient[3] = "SBtoT";
            }
            if (!string.IsNullOrEmpty(device.SystemFault))
            {
                states[4] = States.Danger;
            }
            return new DeviceStates(states, device.BatterySoc, curOrient);
        }
    }
}
