using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model
{
    /// <summary>
    /// Result with body as byte array. 
    /// </summary>
    public class BodyResult
    {
        /// <summary>
        /// Starts false until the constructor sets it.
        /// </summary>
        bool success = default(bool);

        byte[] content = default(byte[]);

        /// <summary>
        /// Takes the array as given and keeps the same reference.
        /// </summary>
        public BodyResult(byte[] content, bool success)
        {
            this.content = content;
            this.success = success;
        }

        /// <summary>
        /// True if request was successful. 
        /// </summary>
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        /// <summary>
        /// Content data as byte array. 
        /// </summary>
        public byte[] Content
        {
            get { return content; }
            set { content = value; }
        }

        /// <summary>
        /// Only Success is written out, so large content is never rendered into logs.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "Success", Success);
            builder.Append("]");
            return builder.ToString();
        }

    }
}
