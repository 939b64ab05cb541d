/*
 * Command that deletes the file named by its location property. When no file exists there,
 * including when the path names a directory, it writes a console message and returns without
 * error.
 */
using System.Collections.Generic;
using System.IO;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class DeleteFileCommand : AbstractCommand
    {
        public const string NAME = "DeleteFile";

        public DeleteFileCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            string location = GetProperty<string>("location");

            if(File.Exists(location))
            {
                File.Delete(location);
            }
            else
            {
                console.WriteLine("File at location '{0}' cannot be deleted, because it does not exist", location);
            }
        }
    }
}
