/*
 * Contract for building commands and the contexts they run in; factories can be chained so that
 * unknown command names fall through to added child factories.
 */
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.PackageManagement;

namespace Jalmemex.AdvancedPackageManager.Command
{
    public interface ICommandFactory
    {
        CommandContext CreateCommandContext();
        CommandContext CreateCommandContext(IPackageReader packageReader);
        void AddCommandFactory(ICommandFactory commandFactory);
        ICommand CreateCommand(CommandContext commandContext, string name, Dictionary<string, string> properties, List<ICommand> commands);
    }
}
