/*
 * Command that makes sure the directory named by its location property exists;
 * Directory.CreateDirectory also creates missing parents and does nothing when the directory is
 * already there.
 */
using System.Collections.Generic;
using System.IO;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class CreateDirectoryCommand : AbstractCommand
    {
        public const string NAME = "CreateDirectory";


        public CreateDirectoryCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            var location = GetProperty<string>("location");

            Directory.CreateDirectory(location);
        }
    }
}
