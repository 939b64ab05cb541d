/*
 * Builds the plugin folder path for a version that is already known, without scanning, and stores
 * it in the property named by pluginFolderResultProperty. The version comes from the property
 * named by versionProperty and replaces the parenthesised part of pluginFolderPattern. The result
 * is joined under the user or system base directory, which must exist, and the optional suffix is
 * appended. The final folder itself is not checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class GetPluginFolderCommand: AbstractCommand
    {
        public const string NAME = "GetPluginFolder";


        public GetPluginFolderCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            var basePluginDir = GetBasePluginDir();
            string postFixPluginDir = GetPropertyOrDefault("postFixPluginDir", "");
            var pluginFolder = GetPluginFolder(basePluginDir, postFixPluginDir);
            var pluginFolderResultProperty = GetProperty<string>("pluginFolderResultProperty");
                  
            PropertyManager.SetProperty(pluginFolderResultProperty, pluginFolder);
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


        private string GetPluginFolder(string basePluginDir, string postFixPluginDir)
        {
            var versionProperty = GetProperty<string>("versionProperty");
            var version = PropertyManager.GetProperty<string>(versionProperty);
            // The greedy pattern spans from the first opening to the last closing parenthesis.
            // Example: pattern v(\d+) with version 12 under base B gives B, a separator, then v12.
            var pluginFolder = basePluginDir + Path.DirectorySeparatorChar + Regex.Replace(GetProperty<string>("pluginFolderPattern"), "\\(.*\\)", version) + postFixPluginDir;

            console.WriteDebugLine("Plugin folder: {0}", pluginFolder);

            return pluginFolder;
        }
    }
}
