using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model
{
    /// <summary>
    /// Result of a failed request.
    /// <para>Web request body content json is: { "status": 400, "error": "...", "message": "...", "path": "/v1/..." }.</para>
    /// </summary>
    public class ErrorResult
    {
        /// <summary>
        /// Filled from the response JSON keys "status", "error", "message" and "path", or by the
        /// builder for errors reported by the client itself.
        /// </summary>
        private int status;
        private string error;
        private string message;
        private string path;

        /// <summary>
        /// Used when the error is read from a response body.
        /// </summary>
        public ErrorResult()
        {
        }

        private ErrorResult(Builder builder)
        {
            status = builder.status;
            error = builder.error;
            message = builder.message;
            path = builder.path;
        }

        /// <summary>
        /// HTTP status code.
        /// </summary>
        [JsonProperty("status")]
        public int Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Error name or code.
        /// </summary>
        [JsonProperty("error")]
        public string Error
        {
            get { return error; }
            set { error = value; }
        }

        /// <summary>
        /// Message text.
        /// </summary>
        [JsonProperty("message")]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Path of the failed request.
        /// </summary>
        [JsonProperty("path")]
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "Status", Status).Append(",");
            StringUtil.Append(builder, "Error", Error).Append(",");
            StringUtil.Append(builder, "Message", Message).Append(",");
            StringUtil.Append(builder, "Path", Path);
            builder.Append("]");
            return builder.ToString();
        }

        public static Builder NewErrorResult()
        {
            return new Builder();
        }

        public class Builder
        {
            internal int status;
            internal string error;
            internal string message;
            internal string path;

            internal Builder()
            {
            }

            public Builder WithStatus(int status)
            {
                this.status = status;
                return this;
            }

            public Builder WithError(string error)
            {
                this.error = error;
                return this;
            }

            public Builder WithMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder WithPath(string path)
            {
                this.path = path;
                return this;
            }

            public ErrorResult Build()
            {
                return new ErrorResult(this);
            }
        }
    }
}
