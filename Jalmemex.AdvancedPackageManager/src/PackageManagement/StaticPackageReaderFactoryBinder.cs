/*
 * A process-wide singleton that forwards CreatePackageReader to whichever factory was last bound
 * with SetPackageReaderFactory. Until a factory is bound, or after null is bound,
 * CreatePackageReader throws PackageException, so callers must bind a factory before creating any
 * readers.
 */
using System;

namespace Jalmemex.AdvancedPackageManager.PackageManagement
{
    public class StaticPackageReaderFactoryBinder : IPackageReaderFactory
    {
        /// <summary>
        /// Created during static initialisation; GetInstance always returns this one object.
        /// </summary>
        private static readonly StaticPackageReaderFactoryBinder instance = new StaticPackageReaderFactoryBinder();

        private IPackageReaderFactory packageReaderFactory = null;

        private StaticPackageReaderFactoryBinder()
        {
        }

        public IPackageReaderFactory GetPackageReaderFactory()
        {
            return packageReaderFactory;
        }

        public void SetPackageReaderFactory(IPackageReaderFactory packageReaderFactory)
        {
            // Replaces any factory bound earlier; null is accepted and unbinds.
            this.packageReaderFactory = packageReaderFactory;
        }

        public IPackageReader CreatePackageReader(Uri location)
        {
            if (packageReaderFactory == null)
            {
                throw new PackageException("Package reader factory not bound");
            }
            return packageReaderFactory.CreatePackageReader(location);
        }

        public static StaticPackageReaderFactoryBinder GetInstance()
        {
            return instance;
        }
    }
}
