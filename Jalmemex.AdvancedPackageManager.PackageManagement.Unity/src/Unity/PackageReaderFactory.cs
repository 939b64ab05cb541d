using System;

namespace Jalmemex.AdvancedPackageManager.PackageManagement.Unity
{
	/// <summary>
	/// Factory for <see cref="PackageReader"/>
	/// </summary>
	public class PackageReaderFactory : IPackageReaderFactory
	{
		/// <summary>
		/// Constructor exposed to unity
		/// </summary>
		public PackageReaderFactory()
		{
		}

		/// <summary>
		/// Factory method to create package readers
		/// </summary>
		/// <param name="location">Package location</param>
		/// <returns>Returns instance of package reader</returns>
		public IPackageReader CreatePackageReader(Uri location)
		{
			// The archive is opened and its manifest checked here, so a bad path or missing
			// manifest throws from this call.
			return new PackageReader(location);
		}
	}
}
