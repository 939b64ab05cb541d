/*
 * Identifies the running platform and stores its short-format name in the global platform
 * property. Windows is recognised by its directory separator, and the bitness of the operating
 * system, not of the process, chooses between the 32-bit and 64-bit Windows values. On any other
 * system the platform stays null and a CommandException reports it as unsupported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalmemex.AdvancedPackageManager.Model;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class DetectPlatformCommand: AbstractCommand
    {
        public const string NAME = "DetectPlatform";


        public DetectPlatformCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            string platform = null;

            if (IsWindows())
            {
                if (IsWindows32Bit())
                {
                    platform = Model.Platform.WINDOWS_I386.ToStringShortFormat();
                }
                else if (IsWindows64Bit())
                {
                    platform = Model.Platform.WINDOWS_AMD64.ToStringShortFormat();
                }
                else
                {
                    throw new CommandException($"Unsupported Windows platform");
                }
            }

            if (platform != null)
            {
                console.WriteDebugLine("Platform detected: {0}", platform);

                Context.PropertyManager.SetProperty("platform", platform);
            }
            else
            {
                throw new CommandException($"Platform not supported");
            }
        }

        private bool IsWindows()
        {
            // Path.DirectorySeparatorChar is a backslash on Windows and a forward slash on
            // Unix-like systems, which makes this a cheap Windows test.
            return Path.DirectorySeparatorChar == '\\';
        }

        private bool IsWindows32Bit()
        {
            return !Environment.Is64BitOperatingSystem;
        }

        private bool IsWindows64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
