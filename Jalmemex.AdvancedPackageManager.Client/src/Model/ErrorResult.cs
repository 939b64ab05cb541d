/*
 * Immutable error record assembled through the nested Builder. NewErrorResult returns an empty
 * builder, each With* call sets one field and returns the same builder, and Build copies the
 * current values into a new ErrorResult. Fields never set keep their defaults: a status of 0 and
 * null strings.
 */
namespace Jalmemex.AdvancedPackageManager.Client.Model
{
    /// <summary>
    /// Failure of an operation: a status, an error code, its message and the path it concerns.
    /// </summary>
    public class ErrorResult
    {
        private readonly int status;
        private readonly string error;
        private readonly string message;
        private readonly string path;

        /// <summary>
        /// Public and taking the builder, so any holder of a builder can also construct directly;
        /// values are copied once, so later With* calls leave this instance unchanged.
        /// </summary>
        public ErrorResult(Builder builder)
        {
            this.status = builder.status;
            this.error = builder.error;
            this.message = builder.message;
            this.path = builder.path;
        }

        public int Status { get { return status; } }

        public string Error { get { return error; } }

        public string Message { get { return message; } }

        public string Path { get { return path; } }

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

            /// <summary>
            /// Internal, so outside this assembly a builder is obtained only through
            /// NewErrorResult.
            /// </summary>
            internal Builder()
            { }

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
