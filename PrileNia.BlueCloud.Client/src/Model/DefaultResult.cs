using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model
{
    /// <summary>
    /// Simple default result.
    /// <para>Web request body content json is: { "success": true, "message": null }.</para>
    /// </summary>
    public class DefaultResult
    {

        /// <summary>
        /// Filled from the response JSON keys "success" and "message"; when a key is missing the
        /// field keeps false or null.
        /// </summary>
        bool success = default(bool);
        string message = default(string);

        /// <summary>
        /// True if request was successful. 
        /// </summary>
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        /// <summary>
        /// Message text. 
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Renders as FullName[Success=...,Message=...], depending on how StringUtil formats each
        /// pair; a null Message is passed on to StringUtil unchanged.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "Success", Success).Append(",");
            StringUtil.Append(builder, "Message", Message);
            builder.Append("]");
            return builder.ToString();
        }

    }
}
