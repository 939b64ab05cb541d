/*
 * Carries the arguments of a key-value search: a start path, a query string, a recursive flag and
 * a comma-joined selector list. The nested Builder gathers these values and accumulates the
 * selectors in a StringBuilder. Build turns that into a plain string, so the built object holds
 * only strings and a flag, and its setters can change them afterwards. Unlike the set-parameter
 * types, the path is kept exactly as given and is not resolved to a leading slash.
 */
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
    public class SearchKeyValuesParameters
    {
        private string path;
        private string query;
        private bool recursive;
        private string selectors;

        private SearchKeyValuesParameters(Builder builder)
        {
            this.path = builder.path;
            this.query = builder.query;
            this.recursive = builder.recursive;
            // If WithSelector was never called, this is an empty string, not null.
            this.selectors = builder.selectors.ToString();
        }

        public string Path
        {
            get => this.path;
            set => this.path = value;
        }

        public string Query
        {
            get => this.query;
            set => this.query = value;
        }

        public bool Recursive
        {
            get => this.recursive;
            set => this.recursive = value;
        }

        public string Selectors
        {
            get => this.selectors;
            set => this.selectors = value;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "Path", this.Path).Append(",");
            StringUtil.Append(builder, "Query", this.Query).Append(",");
            StringUtil.Append(builder, "Recursive", this.Recursive).Append(",");
            StringUtil.Append(builder, "Selectors", this.Selectors);
            builder.Append("]");
            return builder.ToString();
        }

        public static Builder NewSearchKeyValuesParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            /// <summary>
            /// A predefined name to pass to WithSelector.
            /// </summary>
            public const string SELECTOR_INFO = "info";
            internal string path;
            internal string query;
            internal bool recursive;
            internal StringBuilder selectors = new StringBuilder();

            internal Builder()
            {
            }

            public Builder WithPath(string path)
            {
                this.path = path;
                return this;
            }

            public Builder WithQuery(string query)
            {
                this.query = query;
                return this;
            }

            public Builder WithRecursive(bool recursive)
            {
                this.recursive = recursive;
                return this;
            }

            /// <summary>
            /// Joins selectors with commas in call order, so WithSelector("info") followed by
            /// WithSelector("x") gives "info,x". Duplicates are kept. The StringBuilder belongs to
            /// the builder, so a builder reused after Build keeps appending to the earlier
            /// selectors.
            /// </summary>
            public Builder WithSelector(string selector)
            {
                if (selectors.Length > 0)
                {
                    selectors.Append(",");
                }
                selectors.Append(selector);
                return this;
            }

            public SearchKeyValuesParameters Build()
            {
                return new SearchKeyValuesParameters(this);
            }
        }
    }
}
