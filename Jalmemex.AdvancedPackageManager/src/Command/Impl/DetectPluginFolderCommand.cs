/*
 * Chooses one plugin folder under the user or system base directory and stores its path, with an
 * optional suffix appended, in the property named by detectPluginFolderResultProperty. Child
 * folder names are matched against detectPluginFolderPattern, and their first capture group is
 * parsed as an integer version. Without an override the highest version wins; with an integer
 * override only a folder of exactly that version is taken. A missing base directory, or no
 * selected folder, raises a CommandException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class DetectPluginFolderCommand : AbstractCommand
    {
        public const string NAME = "DetectPluginFolder";


        public DetectPluginFolderCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            var basePluginDir = GetBasePluginDir();
            string postFixPluginDir = GetPropertyOrDefault("postFixPluginDir", "");
            var pluginFolder = DetectPluginFolder(basePluginDir, postFixPluginDir);
            var detectPluginFolderResultProperty = GetProperty<string>("detectPluginFolderResultProperty");
                  
            PropertyManager.SetProperty(detectPluginFolderResultProperty, pluginFolder);
        }

        private string GetBasePluginDir()
        {
            string basePluginDir;

            if(PropertyManager.GetProperty<string>("installationType").Equals(Model.InstallationType.INSTALL_AS_USER.ToString()))
            {
                basePluginDir = GetProperty<string>("userBasePluginDir");
            }
            else
            {
                basePluginDir = GetProperty<string>("systemBasePluginDir");                
            }

            if(!Directory.Exists(basePluginDir))
            {
                throw new CommandException($"Invalid base plugin dir '{basePluginDir}'");
            }

            console.WriteDebugLine("basePluginDir={0}", basePluginDir);

            return basePluginDir;
        }


        private string DetectPluginFolder(string basePluginDir, string postFixPluginDir)
        {
            string selectedPluginFolder = null;
            // Int32.MinValue serves both as nothing chosen yet and as no override, so an override
            // equal to Int32.MinValue behaves as no override at all.
            int selectedPluginFolderVersion = Int32.MinValue;

            var versionOverrideProperty = GetProperty<string>("versionOverrideProperty");
            var versionOverride = PropertyManager.GetPropertyOrDefault<int>(versionOverrideProperty, Int32.MinValue);
            var pluginFolderRegex = new Regex(GetProperty<string>("detectPluginFolderPattern"));

            foreach (var pluginDir in Directory.EnumerateDirectories(basePluginDir))
            {
                console.WriteDebugLine("Found child directory '{0}' in basePluginDir", pluginDir);

                Match folderMatch = pluginFolderRegex.Match(new DirectoryInfo(pluginDir).Name);

                if (folderMatch.Success)
                {
                    // Int32.Parse throws if the capture is not an integer. The comparison is
                    // numeric: with pattern v(\d+), folders v9 and v12 select v12, where string
                    // order would pick v9.
                    int pluginFolderVersion = Int32.Parse(folderMatch.Groups[1].Value);

                    if (versionOverride != Int32.MinValue)
                    {
                        // With an override set, if several folder names map to the same number,
                        // the last one enumerated stays selected.
                        if (pluginFolderVersion == versionOverride)
                        {
                            selectedPluginFolder = pluginDir;
                            selectedPluginFolderVersion = versionOverride;
                        }
                    }
                    else if (pluginFolderVersion > selectedPluginFolderVersion)
                    {
                        selectedPluginFolder = pluginDir;
                        selectedPluginFolderVersion = pluginFolderVersion;
                    }
                }
            }

            if (selectedPluginFolder == null)
            {
                throw new CommandException($"Plugin folder not detected");
            }

            // The suffix is joined by plain concatenation, so it must carry its own leading
            // separator; the default empty suffix leaves the path unchanged.
            selectedPluginFolder = selectedPluginFolder + postFixPluginDir;

            console.WriteDebugLine("Plugin folder detected: {0}", selectedPluginFolder);

            return selectedPluginFolder;
        }
    }
}
