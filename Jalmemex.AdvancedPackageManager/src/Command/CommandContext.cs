/*
 * Carries the property manager and package reader that commands run against, assembled through the
 * nested Builder because the constructor is private. Build copies the builder's two fields into
 * readonly fields, so later calls on the builder do not reach a context already built.
 */
using Jalmemex.AdvancedPackageManager.Model;
using Jalmemex.AdvancedPackageManager.PackageManagement;
using Jalmemex.AdvancedPackageManager.PropertyManagement;

namespace Jalmemex.AdvancedPackageManager.Command
{
    public class CommandContext
    {
        private readonly IPropertyManager propertyManager;

        private readonly IPackageReader packageReader;

        private CommandContext(Builder builder)
        {
            propertyManager = builder.propertyManager;
            packageReader = builder.packageReader;
        }

        public IPropertyManager PropertyManager { get { return propertyManager; } }

        /// <summary>
        /// Parsed again from the "platform" property on every read, so a change to that property
        /// shows up on the next access; a value that Platform.FromStringShortFormat cannot match
        /// throws ArgumentException here.
        /// </summary>
        public Platform Platform { get { return Platform.FromStringShortFormat(PropertyManager.GetProperty<string>("platform")); } }

        public IPackageReader PackageReader { get { return packageReader; } }

        public static Builder NewCommandContext()
        {
            return new Builder();
        }

        public class Builder
        {
            internal IPropertyManager propertyManager;

            internal IPackageReader packageReader;

            public Builder WithPropertyManager(IPropertyManager propertyManager)
            {
                this.propertyManager = propertyManager;

                return this;
            }

            public Builder WithPackageReader(IPackageReader packageReader)
            {
                this.packageReader = packageReader;

                return this;
            }

            public CommandContext Build()
            {
                return new CommandContext(this);
            }
        }
    }
}
