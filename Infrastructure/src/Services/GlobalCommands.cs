/*
 * The shell's toolbar commands and each device view's own commands. View models register their
 * commands here; ClearCommands takes every registration back when the shown module changes.
 */
using System.Linq;
using Microsoft.Practices.Prism.Commands;

namespace Infrastructure.Services
{
    /// <summary>
    /// Its composites are static and readonly, so they last as long as the program, and commands
    /// registered to them stay after their view models go unless ClearCommands removes them.
    /// </summary>
    public static class GlobalCommands
    {
        /// <summary>
        /// Executing a composite runs every command registered to it at that moment.
        /// </summary>
        public static readonly CompositeCommand ShowDataViewCommand = new CompositeCommand();
        public static readonly CompositeCommand ShowReadinViewCommand = new CompositeCommand();
        public static readonly CompositeCommand DocumentViewCommand = new CompositeCommand();

        /// <summary>
        /// 清除所有全局命令: unregisters every command from the general and the per-device commands.
        /// </summary>
        public static void ClearCommands()
        {
            // Lists all twelve composites of this file; a composite added to any class below must
            // also be added here, or its registrations stay after the shown module changes.
            var all = new[]
            {
                ShowDataViewCommand, ShowReadinViewCommand, DocumentViewCommand,
                Ph1100GlobalCommands.ShowChargerSetViewCommand, Ph1100GlobalCommands.ShowInverterSetViewCommand1,
                Ph1100GlobalCommands.ShowInverterSetViewCommand2, Ph1100GlobalCommands.RemoveTheAccumulatedDataCommand,
                Ph1000GlobalCommands.ShowChargerSetViewCommand, Ph1000GlobalCommands.ShowInverterSetViewCommand1,
                Ph1000GlobalCommands.ShowInverterSetViewCommand2,
                Pv2000ProGlobalCommands.ParamSettingCommand, Pv2000ProGlobalCommands.RemoteCommand
            };
            foreach (var composite in all)
            {
                // Takes a snapshot before unregistering, so the loop does not walk the collection
                // it is changing.
                foreach (var command in composite.RegisteredCommands.ToList())
                {
                    // Once emptied, executing the composite does nothing until a view model
                    // registers again.
                    composite.UnregisterCommand(command);
                }
            }
        }
    }

    /// <summary>
    /// The PH1100 view's commands, cleared with the rest by GlobalCommands.ClearCommands.
    /// </summary>
    public static class Ph1100GlobalCommands
    {
        public static readonly CompositeCommand ShowChargerSetViewCommand = new CompositeCommand();
        public static readonly CompositeCommand ShowInverterSetViewCommand1 = new CompositeCommand();
        public static readonly CompositeCommand ShowInverterSetViewCommand2 = new CompositeCommand();
        public static readonly CompositeCommand RemoveTheAccumulatedDataCommand = new CompositeCommand();
    }

    public static class Ph1000GlobalCommands
    {
        public static readonly CompositeCommand ShowChargerSetViewCommand = new CompositeCommand();
        public static readonly CompositeCommand ShowInverterSetViewCommand1 = new CompositeCommand();
        public static readonly CompositeCommand ShowInverterSetViewCommand2 = new CompositeCommand();
    }

    /// <summary>
    /// ClearCommands empties both of these too, so the Pv2000Pro view model has to register them
    /// again each time its module is shown.
    /// </summary>
    public static class Pv2000ProGlobalCommands
    {
        public static readonly CompositeCommand ParamSettingCommand = new CompositeCommand();
        public static readonly CompositeCommand RemoteCommand = new CompositeCommand();
    }
}
