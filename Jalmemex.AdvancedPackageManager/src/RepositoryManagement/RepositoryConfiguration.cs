/*
 * An immutable repository location plus a set of named string properties, built through the nested
 * fluent Builder. Build hands the builder's dictionary to the configuration by reference, not as a
 * copy. Calling WithProperty on the same builder after Build therefore changes the properties of
 * configurations it has already built.
 */
using System.Collections.Generic;

namespace Jalmemex.AdvancedPackageManager.RepositoryManagement
{
    public class RepositoryConfiguration
    {
        private readonly string location;
        private readonly Dictionary<string, string> properties;

        private RepositoryConfiguration(Builder builder)
        {
            location = builder.location;
            // Shares the builder's dictionary instance.
            properties = builder.properties;
        }

        public string Location
        {
            get
            {
                return location;
            }
        }

        public static Builder NewRepositoryConfiguration()
        {
            return new Builder();
        }

        public class Builder
        {
            internal Dictionary<string, string> properties = new Dictionary<string, string>();
            /// <summary>
            /// Stays null until WithLocation is called.
            /// </summary>
            internal string location;

            public Builder WithLocation(string location)
            {
                this.location = location;
                return this;
            }

            public Builder WithProperty(string name, string value)
            {
                // The indexer overwrites, so the last value given for a name wins.
                properties[name] = value;
                return this;
            }

            public RepositoryConfiguration Build()
            {
                return new RepositoryConfiguration(this);
            }
        }
    }
}
