/*
 * Holds a package manager setting, the local download directory, built through the nested fluent
 * Builder. Each Build call copies the builder's current value into a new configuration. That value
 * is fixed after construction. If WithLocalDownloadDirectory was never called, the directory is
 * null.
 */
namespace Jalmemex.AdvancedPackageManager.PackageManagement
{
    public class PackageManagerConfiguration
    {
        private readonly string localDownloadDirectory;

        public PackageManagerConfiguration(Builder builder)
        {
            localDownloadDirectory = builder.localDownloadDirectory;
        }

        public string LocalDownloadDirectory { 
            get {
                return localDownloadDirectory;
            }
        }

        public static Builder NewPackageManagerConfiguration() {
            return new Builder();
        }

        public class Builder {
            internal string localDownloadDirectory;

            public Builder WithLocalDownloadDirectory(string localDownloadDirectory)
            {
                this.localDownloadDirectory = localDownloadDirectory;
                // Returning the same builder lets calls be chained before Build.
                return this;
            }

            public PackageManagerConfiguration Build()
            {
                return new PackageManagerConfiguration(this);
            }
        }
    }
}
