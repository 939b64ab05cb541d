using PrileNia.VRHub.Client.Utilities;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Config
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class GetConfigResult
    {
        private string data;
        
        /// <summary>
        /// data
        /// </summary>
        public string Data
        {
            // Holds the configuration content as one raw string; no parsing happens here.
            get { return this.data; }
            set { this.data = value; }
        }

        /// <summary>
        /// Return the string presentation.
        /// </summary>
        /// <returns>String presentation.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            // The data is written in full, so large or sensitive content appears in the text form
            // as is.
            StringUtil.Append(sb, "Data", Data);
            sb.Append("]");
            return sb.ToString();
        }
    }
}
