/*
 * Implements ICommandFactory by refusing every operation except command creation: the registration
 * and both context methods throw CommandException, and CreateCommand yields null whatever it
 * receives.
 */
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.Command;

namespace Jalmemex.AdvancedPackageManager.WindowsAMD64.Command.Impl
{
    public class CommandFactory : ICommandFactory
    {
        /// <summary>
        /// Throws before reading commandFactory, so nothing is registered, even for a null
        /// argument.
        /// </summary>
        public void AddCommandFactory(ICommandFactory commandFactory)
        {
            throw new CommandException("Unsupported operation");
        }

        public CommandContext CreateCommandContext()
        {
            throw new CommandException("Unsupported operation");
        }

        public CommandContext CreateCommandContext(PackageManagement.IPackageReader packageReader)
        {
            throw new CommandException("Unsupported operation");
        }

        /// <summary>
        /// Returns null for every name, so callers must check the result; properties and commands
        /// go unread.
        /// </summary>
        public ICommand CreateCommand(CommandContext commandContext, string name, Dictionary<string, string> properties, List<ICommand> commands)
        {
            return null;
        }
    }
}
