using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Web
{
    /// <summary>
    /// Builds a query string from key/value pairs in the order they are appended. The values are
    /// escaped; the keys are taken as given.
    /// </summary>
    public class QueryParametersBuilder
    {
        private readonly StringBuilder query = new StringBuilder();

        /// <summary>Append a query parameter</summary>
        /// <param name="key">Parameter name</param>
        /// <param name="value">Parameter value</param>
        /// <returns>QueryParametersBuilder - The builder to chain calls</returns>
        public QueryParametersBuilder Append(string key, string value)
        {
            query.Append(query.Length == 0 ? "?" : "&");
            query.Append(key).Append("=").Append(Uri.EscapeDataString(value));
            return this;
        }

        /// <summary>Append a query parameter if the value passes the test</summary>
        /// <param name="key">Parameter name</param>
        /// <param name="value">Parameter value</param>
        /// <param name="include">Returns true when the value is to be appended</param>
        /// <returns>QueryParametersBuilder - The builder to chain calls</returns>
        public QueryParametersBuilder Append(string key, string value, Func<string, bool> include)
        {
            if (include(value))
                Append(key, value);

            return this;
        }

        /// <summary>
        /// The query string with its leading "?", or an empty string when nothing was appended, so
        /// it can be put straight after a path.
        /// </summary>
        public string Build()
        {
            return query.ToString();
        }
    }
}
