using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.BlueCloud.Client.Web;

namespace PrileNia.BlueCloud.Client.Model
{
    /// <summary>
    /// Base of search parameters that ask for one page of results. Page (zero-based) and size go
    /// into the query only when set. TBuilder is the derived builder, which the paging methods of
    /// the base builder return.
    /// </summary>
    public abstract class PageableParameters<TBuilder>
    {
        private int? page;
        private int? size;

        protected PageableParameters(Builder builder)
        {
            page = builder.page;
            size = builder.size;
        }

        [JsonIgnore]
        public int? Page
        {
            get => page;
            set => page = value;
        }

        [JsonIgnore]
        public int? Size
        {
            get => size;
            set => size = value;
        }

        /// <summary>
        /// Appends "page" and "size" for the values that are set.
        /// </summary>
        protected void AppendQueryParameters(QueryParametersBuilder queryParameters)
        {
            if (page.HasValue) queryParameters.Append("page", page.Value.ToString(CultureInfo.InvariantCulture));
            if (size.HasValue) queryParameters.Append("size", size.Value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Only the paging part, "Page=...,Size=...", for the derived ToString to embed.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            StringUtil.Append(sb, "Page", Page).Append(",");
            StringUtil.Append(sb, "Size", Size);
            return sb.ToString();
        }

        public abstract class Builder
        {
            internal int? page;
            internal int? size;
            private TBuilder outerBuilder;

            protected Builder()
            {
            }

            /// <summary>
            /// The derived builder registers itself here so WithPage and WithSize can return it.
            /// </summary>
            protected void SetOuterBuilder(TBuilder outerBuilder)
            {
                this.outerBuilder = outerBuilder;
            }

            public TBuilder WithPage(int page)
            {
                this.page = page;
                return outerBuilder;
            }

            public TBuilder WithSize(int size)
            {
                this.size = size;
                return outerBuilder;
            }
        }
    }
}
