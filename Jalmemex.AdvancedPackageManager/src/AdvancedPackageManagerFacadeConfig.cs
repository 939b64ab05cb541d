/*
 * Immutable settings for one facade, assembled through the nested Builder and read by the facade's
 * Initialize on every operation. Build hands the builder's two dictionaries to the config by
 * reference, not as copies. Changes made to them, or through WithCommandFactory on the same
 * builder after Build, therefore still show in the built config. Fields never set keep their
 * defaults: a null config path, the zero value of each enum and empty dictionaries.
 */
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.Command;
using Jalmemex.AdvancedPackageManager.Model;

namespace Jalmemex.AdvancedPackageManager
{
    /// <summary>
    /// What one facade works with: the config file, the remote repository type chosen in it, the
    /// installation type, extra properties and the platform command factories.
    /// </summary>
    public class AdvancedPackageManagerFacadeConfig
    {
        /// <summary>
        /// Names a remote location in the config file's "remoteRepositories".
        /// </summary>
        public enum RepositoryType
        {
            /// <summary>
            /// With no WithRepositoryType call the builder keeps this first member, value zero, so
            /// FILE is the default.
            /// </summary>
            FILE,
            HTTP
        }

        private readonly InstallationType installationType;
        private readonly Dictionary<string, string> properties;
        private readonly string config;
        private readonly RepositoryType repositoryType;
        private readonly Dictionary<Platform, ICommandFactory> commandFactories;

        private AdvancedPackageManagerFacadeConfig(Builder builder)
        {
            installationType = builder.installationType;
            properties = builder.properties;
            config = builder.config;
            repositoryType = builder.repositoryType;
            commandFactories = builder.commandFactories;
        }

        public InstallationType InstallationType { get { return installationType; } }

        public Dictionary<string, string> Properties { get { return properties; } }

        public string Config { get { return config; } }

        public RepositoryType Repository { get { return repositoryType; } }

        public Dictionary<Platform, ICommandFactory> CommandFactories { get { return commandFactories; } }

        public static Builder NewAdvancedPackageManagerServiceFacadeConfig()
        {
            return new Builder();
        }

        public class Builder
        {
            internal InstallationType installationType;
            /// <summary>
            /// Starts empty so the facade has a dictionary to add even when WithProperties is never
            /// called.
            /// </summary>
            internal Dictionary<string, string> properties = new Dictionary<string, string>();
            /// <summary>
            /// Path of the JSON file the facade reads on every operation; left null,
            /// File.ReadAllText throws and each operation returns that error.
            /// </summary>
            internal string config;
            internal RepositoryType repositoryType;
            internal Dictionary<Platform, ICommandFactory> commandFactories = new Dictionary<Platform, ICommandFactory>();

            internal Builder()
            {
            }

            public Builder WithInstallationType(InstallationType installationType)
            {
                this.installationType = installationType;
                return this;
            }

            public Builder WithProperties(Dictionary<string, string> properties)
            {
                // Replaces the whole dictionary rather than merging into it, and keeps the
                // caller's instance.
                this.properties = properties;
                return this;
            }

            public Builder WithConfig(string config)
            {
                this.config = config;
                return this;
            }

            public Builder WithRepositoryType(RepositoryType repositoryType)
            {
                this.repositoryType = repositoryType;
                return this;
            }

            public Builder WithCommandFactory(Platform platform, ICommandFactory commandFactory)
            {
                // Indexer assignment, so registering a second factory for the same platform
                // replaces the first instead of throwing.
                this.commandFactories[platform] = commandFactory;
                return this;
            }

            public AdvancedPackageManagerFacadeConfig Build()
            {
                return new AdvancedPackageManagerFacadeConfig(this);
            }
        }
    }
}
