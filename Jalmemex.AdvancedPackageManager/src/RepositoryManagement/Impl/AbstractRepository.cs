/*
 * Base class for repositories that holds the RepositoryConfiguration they were built with. It also
 * defines the catalog file name that subclasses append to Location.
 */
using Jalmemex.AdvancedPackageManager.Model;
using Jalmemex.AdvancedPackageManager.Utilities.Progress;

namespace Jalmemex.AdvancedPackageManager.RepositoryManagement.Impl
{
    public abstract class AbstractRepository
    {
        /// <summary>
        /// Subclasses resolve it as Location + "/" + this name.
        /// </summary>
        protected const string PACKAGES_FILE = "packages.json";

        private readonly RepositoryConfiguration configuration;

        public AbstractRepository(RepositoryConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public RepositoryConfiguration Configuration
        {
            get
            {
                return configuration;
            }
        }
    }
}
