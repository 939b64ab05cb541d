/*
 * Command that copies the single package file named by fileName to its location property through
 * the context's package reader, which the context must hold.
 */
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.PackageManagement;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class ExtractFileCommand : AbstractCommand
    {
        public const string NAME = "ExtractFile";


        public ExtractFileCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            Context.PackageReader.ExtractFile(GetProperty<string>("fileName"), GetProperty<string>("location"));
        }
    }
}
