/*
 * Finds which application versions have plugin directories and publishes them as one
 * comma-separated string under the property name given by applicationVersionsResultProperty. The
 * base directory is the user or the system setting, chosen by the global installationType
 * property. Each child folder name is matched against pluginFolderPattern, and its first capture
 * group is taken as the version and kept only if versionWhitelist lists it. A version override,
 * when set, replaces the scan. Finding nothing either throws or, with failOnError false, stores an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Jalmemex.AdvancedPackageManager.Model;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class DetectApplicationVersionCommand: AbstractCommand
    {
        public const string NAME = "DetectApplicationVersion";


        public DetectApplicationVersionCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            var basePluginDir = GetBasePluginDir();
            var applicationVersions = DetectApplicationVersions(basePluginDir);

            // failOnError defaults to true, so without that setting an empty result aborts with
            // errorMessage, which itself defaults to empty.
            if (applicationVersions.Count == 0)
            {
                var failOnError = GetPropertyOrDefault("failOnError", true);
                string errorMessage = GetPropertyOrDefault("errorMessage", "");

                if (failOnError)
                {
                    throw new CommandException(errorMessage);
                }
                else
                {
                    console.WriteDebugLine("No versions found");
                }
            }

            // Also reached after a non-fatal empty result, where String.Join of an empty list
            // writes an empty string.
            var applicationVersionsResultProperty = GetProperty<string>("applicationVersionsResultProperty");
                  
            PropertyManager.SetProperty(applicationVersionsResultProperty, String.Join(",", applicationVersions));
        }

        private string GetBasePluginDir()
        {
            string basePluginDir;

            // Only the exact text INSTALL_AS_USER selects the user directory; any other value,
            // including INSTALL_AS_SYSTEM, falls to the system directory.
            if(PropertyManager.GetProperty<string>("installationType").Equals(Model.InstallationType.INSTALL_AS_USER.ToString()))
            {
                basePluginDir = GetProperty<string>("userBasePluginDir");
            }
            else
            {
                basePluginDir = GetProperty<string>("systemBasePluginDir");                
            }

            console.WriteDebugLine("basePluginDir={0}", basePluginDir);

            return basePluginDir;
        }

        private List<string> DetectApplicationVersions(string basePluginDir)
        {
            List<String> applicationVersions = new List<string>();

            // A missing base directory yields no versions even when an override is set, because
            // this check runs first.
            if (!Directory.Exists(basePluginDir))
            {
                return applicationVersions;
            }

            var versionOverrideProperty = GetProperty<string>("versionOverrideProperty");
            var versionOverride = PropertyManager.GetPropertyOrDefault<string>(versionOverrideProperty, null);
            // Entries are compared as exact strings after splitting on commas, so a space around a
            // comma becomes part of an entry.
            var versionWhitelist = new HashSet<string>(GetProperty<string>("versionWhitelist").Split(','));

            if(versionOverride == null)
            {
                var pluginFolderRegex = new Regex(GetProperty<string>("pluginFolderPattern"));

                foreach (var pluginDir in Directory.EnumerateDirectories(basePluginDir))
                {
                    console.WriteDebugLine("Found child directory '{0}' in basePluginDir", pluginDir);

                    Match folderMatch = pluginFolderRegex.Match(new DirectoryInfo(pluginDir).Name);

                    if (folderMatch.Success)
                    {
                        // Example: with pattern v(\d+) and folders v12 and v13, a whitelist of 12
                        // keeps only 12 and logs 13 as excluded.
                        var pluginFolderVersion = folderMatch.Groups[1].Value;

                        if (versionWhitelist.Contains(pluginFolderVersion))
                        {
                            console.WriteDebugLine("Found version '{0}'", pluginFolderVersion);

                            applicationVersions.Add(pluginFolderVersion);
                        }
                        else
                        {
                            console.WriteDebugLine("Exclude version '{0}'", pluginFolderVersion);
                        }
                    }
                }
            }
            else
            {
                console.WriteDebugLine("Override version '{0}'", versionOverride);

                // The override is used as it stands, bypassing both the pattern and the whitelist.
                applicationVersions.Add(versionOverride);
            }

            return applicationVersions;
        }
    }
}
