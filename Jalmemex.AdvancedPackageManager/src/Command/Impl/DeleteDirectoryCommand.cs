/*
 * Command that removes the directory named by its location property together with all of its
 * contents. A missing directory is only reported on the console, so the step completes without
 * throwing.
 */
using System.Collections.Generic;
using System.IO;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class DeleteDirectoryCommand: AbstractCommand
    {
        public const string NAME = "DeleteDirectory";

        public DeleteDirectoryCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            var location = GetProperty<string>("location");

            if (Directory.Exists(location))
            {
                Directory.Delete(location, true);
            }
            else
            {
                console.WriteLine("Directory at location '{0}' cannot be deleted, because it does not exist", location);
            }
        }
    }
}
