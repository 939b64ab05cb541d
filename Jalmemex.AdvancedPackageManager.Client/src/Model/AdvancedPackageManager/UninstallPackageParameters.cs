/*
 * Holds the name, version and options of a package to uninstall, assembled through the nested
 * Builder. NewUninstallPackageParameters returns an empty builder, and each With* call stores one
 * value and returns that same builder for chaining. Build hands the builder to the constructor,
 * which copies whatever it holds at that moment. Name and version are null unless set, and options
 * default to an Options instance built with no settings.
 */
using System.Text;
using Jalmemex.AdvancedPackageManager.Utilities;

namespace Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager
{
    public class UninstallPackageParameters
    {
        private readonly string name;

        private readonly string version;

        private readonly Options options;

        public UninstallPackageParameters(Builder builder)
        {
            // The copy happens only here, so later With* calls on the same builder change only
            // instances built after them; the Options reference is shared with the builder.
            this.name = builder.name;
            this.version = builder.version;
            this.options = builder.options;
        }

        public string Name { get { return name; } }

        public string Version { get { return version; } }

        public Options Options { get { return options; } }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(GetType().FullName);
            builder.Append("[");
            // Uses the StringUtil.Append extension to write name=value pairs, for example
            // Name=foo,Version=1.0,Options= and then the options' ToString; a null name or version
            // prints as an empty value.
            builder.Append("Name", this.Name).Append(",");
            builder.Append("Version", this.Version).Append(",");
            builder.Append("Options", this.Options);
            builder.Append("]");
            return builder.ToString();
        }

        public static Builder NewUninstallPackageParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string name;
            internal string version;
            // Default options unless WithOptions is called.
            internal Options options = Options.NewOptions().Build();

            internal Builder()
            { }

            public Builder WithName(string name)
            {
                this.name = name;
                return this;
            }

            public Builder WithVersion(string version)
            {
                this.version = version;
                return this;
            }

            public Builder WithOptions(Options options)
            {
                this.options = options;
                return this;
            }

            public UninstallPackageParameters Build()
            {
                return new UninstallPackageParameters(this);
            }
        }
    }
}
