/*
 * Describes how a package operation should run: tags, free-form properties, whether to install for
 * the user or the system, and which repository type to use, all gathered through a fluent Builder
 * and fixed at Build. The constructor copies the builder's tag list and property dictionary by
 * reference, so the built Options and the builder share them. When neither install flag was set it
 * falls back to a user install; when both were set, both stay true as given.
 */
using System;
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.Utilities.Collections;

namespace Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager
{
    public class Options
    {
        private readonly List<string> tags;

        private readonly Dictionary<string, string> properties;

        private readonly bool installAsUser;

        private readonly bool installAsSystem;

        private readonly AdvancedPackageManagerFacadeConfig.RepositoryType repositoryType;

        public Options(Builder builder)
        {
            this.tags = builder.tags;
            this.properties = builder.properties;
            if (!builder.installAsUser && !builder.installAsSystem)
            {
                this.installAsUser = true;
                this.installAsSystem = false;
            }
            else
            {
                this.installAsUser = builder.installAsUser;
                this.installAsSystem = builder.installAsSystem;
            }
            this.repositoryType = builder.repositoryType;
        }

        public List<string> Tags { get { return tags; } }

        public Dictionary<string, string> Properties { get { return properties; } }

        public bool InstallAsUser { get { return installAsUser; } }

        public bool InstallAsSystem { get { return installAsSystem; } }

        public AdvancedPackageManagerFacadeConfig.RepositoryType Repository { get { return repositoryType; } }

        public static Builder NewOptions()
        {
            return new Builder();
        }

        public class Builder
        {
            /// <summary>
            /// Left at the enum's default value unless WithRepositoryType is called.
            /// </summary>
            internal AdvancedPackageManagerFacadeConfig.RepositoryType repositoryType;
            internal List<string> tags = new List<string>();
            internal Dictionary<string, string> properties = new Dictionary<string, string>();
            /// <summary>
            /// Both flags start false, a combination the Options constructor turns into a user
            /// install.
            /// </summary>
            internal bool installAsUser = false;
            internal bool installAsSystem = false;

            internal Builder()
            {}

            public Builder WithTags(string tags)
            {
                if (tags != null)
                {
                    // Splits on commas and trims each piece, keeping empty pieces, so "a, b,,c"
                    // adds "a", "b", "" and "c" after any tags already present.
                    foreach (String tag in tags.Split(new Char[] { ',' }))
                    {
                        this.tags.Add(tag.Trim());
                    }
                }
                return this;
            }

            public Builder WithTags(List<string> tags)
            {
                // Replaces the whole list with the caller's own instance, dropping tags added
                // earlier and sharing the list with the caller.
                this.tags = tags;
                return this;
            }

            public Builder WithProperty(string name, string value)
            {
                // Dictionary.Add throws ArgumentException when the name was already added, so each
                // property name can be set only once here.
                this.properties.Add(name, value);
                return this;
            }

            public Builder WithProperties(Dictionary<string, string> properties)
            {
                this.properties.AddAll(properties);
                return this;
            }

            public Builder WithInstallAsUser(bool installAsUser)
            {
                this.installAsUser = installAsUser;
                return this;
            }

            public Builder WithInstallAsSystem(bool installAsSystem)
            {
                this.installAsSystem = installAsSystem;
                return this;
            }

            public Builder WithRepositoryType(AdvancedPackageManagerFacadeConfig.RepositoryType repositoryType)
            {
                this.repositoryType = repositoryType;
                return this;
            }

            public Options Build()
            {
                return new Options(this);
            }
        }
    }
}
