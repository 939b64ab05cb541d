/*
 * Carries an event's binary payload together with a length that is set separately through the
 * builder. Length is never derived from the bytes.
 */
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.VRHub.Client.EventModel
{
    public class Data
    {
        private byte[] value;
        private int length;

        private Data(Builder builder)
        {
            value = builder.value;
            length = builder.length;
        }

        public byte[] Value
        {
            get { return value; }
        }

        public string Text
        {
            // Decodes the whole array through StringUtil, independent of Length.
            get { return StringUtil.GetString(value); }
        }

        public int Length
        {
            get { return length; }
        }

        public bool IsEmpty()
        {
            // For example, withText("abc") without withLength leaves Length at 0, so IsEmpty is
            // true although bytes are present.
            return (value == null) || length <= 0;
        }

        // Builder
        public static Builder NewData()
        {
            return new Builder();
        }

        public class Builder
        {
            /// <summary>
            /// Starts as null, so Build without withValue or withText gives a Data whose IsEmpty is
            /// true.
            /// </summary>
            internal byte[] value = null!;
            internal int length;

            internal Builder()
            {
            }

            public Builder withValue(byte[] value)
            {
                this.value = value;
                return this;
            }

            public Builder withText(string text)
            {
                return withValue(StringUtil.GetBytes(text));
            }

            public Builder withLength(int length)
            {
                this.length = length;
                return this;
            }

            public Data Build()
            {
                return new Data(this);
            }
        }
    }
}
