/*
 * Thrown when a package lookup fails; the facade catches it and returns its message.
 */
using System;

namespace Jalmemex.AdvancedPackageManager.PackageManagement
{
    public class PackageException : Exception
    {
        public PackageException(string message) : base(message)
        {
        }
    }
}
