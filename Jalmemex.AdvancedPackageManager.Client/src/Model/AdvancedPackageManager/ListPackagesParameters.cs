/*
 * Carries the Options for a package listing request, assembled through the nested fluent Builder
 * that starts from default Options and may swap them before Build. The constructor copies the
 * builder's options reference, so reassigning options on the builder afterwards does not change an
 * instance already built.
 */
using System.Text;
using Jalmemex.AdvancedPackageManager.Utilities;

namespace Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager
{
    public class ListPackagesParameters
    {
        private readonly Options options;

        public ListPackagesParameters(Builder builder)
        {
            this.options = builder.options;
        }

        public Options Options { get { return options; } }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(GetType().FullName);
            builder.Append("[");
            builder.Append("Options", this.Options);
            builder.Append("]");
            return builder.ToString();
        }

        /// <summary>
        /// Instances come through this factory, since the Builder constructor is internal.
        /// </summary>
        public static Builder NewListPackagesParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            // Default options unless WithOptions is called.
            internal Options options = Options.NewOptions().Build();

            internal Builder()
            { }

            public Builder WithOptions(Options options)
            {
                this.options = options;
                return this;
            }

            /// <summary>
            /// Builds the given Options.Builder at call time, so edits made to that builder
            /// afterwards are not seen here.
            /// </summary>
            public Builder WithOptions(Options.Builder builder)
            {
                this.options = builder.Build();
                return this;
            }

            public ListPackagesParameters Build()
            {
                return new ListPackagesParameters(this);
            }
        }
    }
}
