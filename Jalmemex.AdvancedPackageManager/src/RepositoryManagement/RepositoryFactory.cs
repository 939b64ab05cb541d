/*
 * Chooses a repository implementation from the start of the configured location, ignoring case.
 * Local repositories accept only locations starting with "file". Remote ones accept "file" or
 * "http". Any other location throws ArgumentException.
 */
using System;

using Jalmemex.AdvancedPackageManager.RepositoryManagement.Impl;

namespace Jalmemex.AdvancedPackageManager.RepositoryManagement
{
    public class RepositoryFactory
    {
        private const string FILE_PROTOCOL = "file";
        private const string HTTP_PROTOCOL = "http";

        private RepositoryFactory()
        {
        }

        public static ILocalRepository GetLocalRepository(RepositoryConfiguration configuration)
        {
            // This is a plain prefix test, not URI parsing, so any location that begins with these
            // four letters passes.
            if (configuration.Location.StartsWith(FILE_PROTOCOL, StringComparison.InvariantCultureIgnoreCase))
            {
                return new FileRepository(configuration);
            }
            throw new ArgumentException("No suitable local repository found for location '" + configuration.Location + "'");
        }

        public static IRemoteRepository GetRemoteRepository(RepositoryConfiguration configuration)
        {
            if (configuration.Location.StartsWith(FILE_PROTOCOL, StringComparison.InvariantCultureIgnoreCase))
            {
                return new FileRepository(configuration);
            }
            else if (configuration.Location.StartsWith(HTTP_PROTOCOL, StringComparison.InvariantCultureIgnoreCase))
            {
                return new HttpRepository(configuration);
            }
            throw new ArgumentException("No suitable remote repository found for location '" + configuration.Location + "'");
        }
    }
}
