using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Config
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class GetApplicationConfigResult
    {
        /// <summary>
        /// Raw JSON text; GetConfig parses it on demand each time it is called.
        /// </summary>
        private string config;
        
        /// <summary>
        /// config
        /// </summary>
        public string Config
        {
            get { return this.config; }
            set { this.config = value; }
        }

        /// <summary>
        /// Get config as the specified generic instance.
        /// </summary>
        /// <returns>Generic instance.</returns>
        public T GetConfig<T>()
        {
            // The text is parsed again on every call, and parse errors come from Json.NET. A null
            // config makes Json.NET throw rather than return a default.
            return JsonConvert.DeserializeObject<T>(config);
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
            // The full config text is written unmasked.
            PrileNia.VRHub.Client.Utilities.StringUtil.Append(sb, "Config", Config);
            sb.Append("]");
            return sb.ToString();
        }
    }
}
