/*
 * Turns a command name, its properties and its child commands into a concrete command object, and
 * builds the contexts those commands run against. Each context carries this factory's property
 * manager and, through the second overload, a package reader. A name is matched first against the
 * built-in command set. Only an unmatched name is offered to child factories, in the order they
 * were added. A name that no factory recognises raises a CommandException.
 */
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.PropertyManagement;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class CommandFactory : ICommandFactory
    {
        /// <summary>
        /// Shared by every context this factory builds, so all commands created from those contexts
        /// read and write the same properties.
        /// </summary>
        private readonly IPropertyManager propertyManager = null;
        /// <summary>
        /// Consulted only for names missing from the built-in switch, in insertion order, so a
        /// child can never override a built-in name.
        /// </summary>
        private readonly List<ICommandFactory> childFactories = new List<ICommandFactory>();


        public CommandFactory(IPropertyManager propertyManager)
        {
            this.propertyManager = propertyManager;
        }

        public CommandContext CreateCommandContext()
        {
            return CommandContext.NewCommandContext().WithPropertyManager(propertyManager).Build();
        }

        /// <summary>
        /// Needed for commands that read from a package, such as ExtractFile and ExtractDirectory,
        /// which call Context.PackageReader.
        /// </summary>
        public CommandContext CreateCommandContext(Jalmemex.AdvancedPackageManager.PackageManagement.IPackageReader packageReader)
        {
            return CommandContext.NewCommandContext().WithPropertyManager(propertyManager).WithPackageReader(packageReader).Build();
        }

        public void AddCommandFactory(ICommandFactory commandFactory)
        {
            this.childFactories.Add(commandFactory);
        }

        public ICommand CreateCommand(CommandContext commandContext, string name, Dictionary<string, string> properties, List<ICommand> commands)
        {
            ICommand command = null;
            switch (name)
            {
                case CreateDirectoryCommand.NAME:
                    command = new CreateDirectoryCommand(commandContext, properties, commands);
                    break;
                case DetectApplicationVersionCommand.NAME:
                    command = new DetectApplicationVersionCommand(commandContext, properties, commands);
                    break;
                case DeleteDirectoryCommand.NAME:
                    command = new DeleteDirectoryCommand(commandContext, properties, commands);
                    break;
                case DeleteFileCommand.NAME:
                    command = new DeleteFileCommand(commandContext, properties, commands);
                    break;
                case DetectPlatformCommand.NAME:
                    command = new DetectPlatformCommand(commandContext, properties, commands);
                    break;
                case DetectPluginFolderCommand.NAME:
                    command = new DetectPluginFolderCommand(commandContext, properties, commands);
                    break;
                case ExtractDirectoryCommand.NAME:
                    command = new ExtractDirectoryCommand(commandContext, properties, commands);
                    break;
                case ExtractFileCommand.NAME:
                    command = new ExtractFileCommand(commandContext, properties, commands);
                    break;
                case ForEachCommand.NAME:
                    command = new ForEachCommand(commandContext, properties, commands);
                    break;
                case GetEnvironmentVariablesCommand.NAME:
                    command = new GetEnvironmentVariablesCommand(commandContext, properties, commands);
                    break;
                case GetPluginFolderCommand.NAME:
                    command = new GetPluginFolderCommand(commandContext, properties, commands);
                    break;
                // Each child gets the same arguments, and the first non-null result stops the
                // search. A child that is itself a CommandFactory throws for names it does not
                // know instead of returning null, which ends the loop with that exception.
                default:
                    foreach (var childFactory in this.childFactories)
                    {
                        command = childFactory.CreateCommand(commandContext, name, properties, commands);

                        if (command != null)
                        {
                            break;
                        }
                    }

                    break;
            }

            // Reached when no built-in case matched and every child returned null, or when no
            // children were added.
            if (command == null)
            {
                throw new CommandException($"Command with name '{name}' not supported");
            }

            return command;
        }
    }
}
