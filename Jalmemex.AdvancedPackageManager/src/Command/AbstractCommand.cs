/*
 * Keeps a command's context, name, raw properties and subcommands for subclasses, which implement
 * Execute and read settings through GetProperty and GetPropertyOrDefault. All commands share one
 * console, fetched from ConsoleFactory when the type is first used.
 */
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.PropertyManagement;
using Jalmemex.AdvancedPackageManager.Utilities.Console;

namespace Jalmemex.AdvancedPackageManager.Command
{
    /// <summary>
    /// Base of the manifest commands: holds the raw properties and resolves them through the
    /// property manager each time one is read.
    /// </summary>
    public abstract class AbstractCommand : ICommand
    {
        protected static readonly IConsole console = ConsoleFactory.GetConsole();

        private readonly CommandContext context;
        private readonly string name;
        private readonly Dictionary<string, string> properties;
        private readonly List<ICommand> commands;

        protected AbstractCommand(CommandContext context, string name, Dictionary<string, string> properties, List<ICommand> commands)
        {
            this.context = context;
            this.name = name;
            // Null properties or subcommands become empty collections, so subclasses and
            // GetProperty never need a null check.
            this.properties = properties ?? new Dictionary<string, string>();
            this.commands = commands ?? new List<ICommand>();
        }

        public string Name { get { return name; } }

        public Dictionary<string, string> Properties { get { return properties; } }

        protected CommandContext Context { get { return context; } }

        protected IPropertyManager PropertyManager { get { return context.PropertyManager; } }

        protected List<ICommand> Commands { get { return commands; } }

        public abstract void Execute();

        protected T GetProperty<T>(string name)
        {
            if (!properties.ContainsKey(name))
            {
                // A missing key fails only when read, for example: Command 'copy' requires
                // property 'source'.
                throw new CommandException($"Command '{this.name}' requires property '{name}'");
            }

            return PropertyManager.ResolvePropertyValue<T>(properties[name]);
        }

        protected T GetPropertyOrDefault<T>(string name, T defaultValue)
        {
            // The default applies only when the key is absent; a key present with any value, even
            // an empty one, is resolved instead.
            return properties.ContainsKey(name) ? GetProperty<T>(name) : defaultValue;
        }
    }
}
