/*
 * Command that copies the package directory named by its directory property to its location
 * property through the context's package reader, so the context must have been created with a
 * reader.
 */
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.PackageManagement;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class ExtractDirectoryCommand : AbstractCommand
    {
        public const string NAME = "ExtractDirectory";


        public ExtractDirectoryCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            Context.PackageReader.ExtractDirectory(GetProperty<string>("directory"), GetProperty<string>("location"));
        }
    }
}
