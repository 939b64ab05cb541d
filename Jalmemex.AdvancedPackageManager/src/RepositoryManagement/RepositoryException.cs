/*
 * Exception for repository failures, carrying only a message.
 */
using System;

namespace Jalmemex.AdvancedPackageManager.RepositoryManagement
{
    public class RepositoryException : Exception
    {
        public RepositoryException(string message) : base(message)
        {
        }
    }
}
