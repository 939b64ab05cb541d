/*
 * Gives the whole process one command factory entry point, which forwards every call to a root
 * factory bound at runtime. The single instance is created eagerly and reached through
 * GetInstance. SetRootCommandFactory must run before any factory method, or that method throws a
 * CommandException saying the root is not bound. Binding again replaces the root, and binding null
 * returns the binder to the unbound state.
 */
using System.Collections.Generic;

namespace Jalmemex.AdvancedPackageManager.Command
{
    public class StaticRootCommandFactoryBinder : ICommandFactory
    {
        /// <summary>
        /// Static initialisation creates this instance once, and the private constructor keeps
        /// other code from making more.
        /// </summary>
        private static readonly StaticRootCommandFactoryBinder instance = new StaticRootCommandFactoryBinder();
        private ICommandFactory rootCommandFactory = null;

        private StaticRootCommandFactoryBinder()
        {
        }

        public ICommandFactory GetRootCommandFactory()
        {
            return rootCommandFactory;
        }

        public void SetRootCommandFactory(ICommandFactory rootCommandFactory)
        {
            this.rootCommandFactory = rootCommandFactory;
        }

        public CommandContext CreateCommandContext()
        {
            if (rootCommandFactory == null)
            {
                throw new CommandException("Root command factory not bound");
            }

            return rootCommandFactory.CreateCommandContext();
        }

        public CommandContext CreateCommandContext(Jalmemex.AdvancedPackageManager.PackageManagement.IPackageReader packageReader)
        {
            if (rootCommandFactory == null)
            {
                throw new CommandException("Root command factory not bound");
            }

            return rootCommandFactory.CreateCommandContext(packageReader);
        }

        public void AddCommandFactory(ICommandFactory commandFactory)
        {
            if (rootCommandFactory == null)
            {
                throw new CommandException("Root command factory not bound");
            }

            // Child factories are registered on the current root, so a root bound later does not
            // see them.
            rootCommandFactory.AddCommandFactory(commandFactory);
        }

        public ICommand CreateCommand(CommandContext commandContext, string name, Dictionary<string, string> properties, List<ICommand> commands)
        {
            if (rootCommandFactory == null)
            {
                throw new CommandException("Root command factory not bound");
            }

            return rootCommandFactory.CreateCommand(commandContext, name, properties, commands);
        }

        public static StaticRootCommandFactoryBinder GetInstance()
        {
            return instance;
        }
    }
}
