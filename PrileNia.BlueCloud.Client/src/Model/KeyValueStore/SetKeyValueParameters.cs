/*
 * Describes one write of a value under a path and key, together with the logic that splits a large
 * value into chunked requests. WithValue with a content type, WithValueText, WithValueJson and
 * WithExpireAt collect metadata in a KeyValueInfo builder. Build turns that into Info unless an
 * Info was supplied directly. Upload code then calls HasNextChunk and GetNextChunk with a chunk
 * number rising from 0 and passes each checksum on as the next previous hash. The first chunk
 * carries info and restrictions; later chunks carry only path, key, bytes, chunk number and
 * checksum.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
    public class SetKeyValueParameters
    {
        private string path;
        private string key;
        private Nullable<int> chunkNumber;
        private byte[] value;
        private string checksum;
        private KeyValueInfo info;
        private Restrictions restrictions;

        /// <summary>
        /// chunkNumber and checksum are not taken from the builder. Only GetNextChunk fills them,
        /// so a freshly built object leaves both out of its JSON.
        /// </summary>
        private SetKeyValueParameters(Builder builder)
        {
            this.path = builder.path;
            this.key = builder.key;
            this.value = builder.value;
            this.info = builder.info;
            this.restrictions = builder.restrictions;
        }

        [JsonProperty("path")]
        public string Path
        {
            // Resolved on every read, so a stored "a/b" is sent as "/a/b" and a null path as "/".
            get => Model.KeyValueStore.Path.Resolve(this.path).ToString();
            set => this.path = value;
        }

        [JsonProperty("key")]
        public string Key
        {
            get => this.key;
            set => this.key = value;
        }

        [JsonProperty("chunkNumber", NullValueHandling = NullValueHandling.Ignore)]
        internal Nullable<int> ChunkNumber
        {
            get => this.chunkNumber;
            set => this.chunkNumber = value;
        }

        [JsonProperty("value")]
        public byte[] Value
        {
            get => this.value;
            set => this.value = value;
        }

        [JsonProperty("checksum", NullValueHandling = NullValueHandling.Ignore)]
        internal string Checksum
        {
            get => this.checksum;
            set => this.checksum = value;
        }

        [JsonProperty("info", NullValueHandling = NullValueHandling.Ignore)]
        public KeyValueInfo Info
        {
            get => this.info;
            set => this.info = value;
        }

        [JsonProperty("restrictions", NullValueHandling = NullValueHandling.Ignore)]
        public Restrictions Restrictions
        {
            get => this.restrictions;
            set => this.restrictions = value;
        }

        /// <summary>
        /// Relies on GetNumberOfChunks, so Info must be set and chunkSize must be positive. A Size
        /// of 0 gives zero chunks, so HasNextChunk(0, n) is already false.
        /// </summary>
        internal bool HasNextChunk(int chunkNumber, int chunkSize)
        {
            return chunkNumber < this.GetNumberOfChunks(chunkSize);
        }

        internal SetKeyValueParameters GetNextChunk(int chunkNumber, int chunkSize, string previousHash, HashingAlgorithmHandler hashingAlgorithmHandler)
        {
            int numberOfChunks = this.GetNumberOfChunks(chunkSize);
            // A value that fits in one chunk is sent as this object itself, hashed over the whole
            // value, with no chunk number set.
            if (numberOfChunks == 1)
            {
                this.checksum = hashingAlgorithmHandler(this, previousHash, this.value);
                return this;
            }

            Builder builder = NewSetKeyValueParameters();
            builder.WithPath(this.path);
            builder.WithKey(this.key);
            // Only chunk 0 carries the info, now holding the chunk count and size, plus the
            // restrictions. This assignment changes this.info in place.
            if (chunkNumber == 0)
            {
                this.info.ChunkInfo = ChunkInfo.NewChunkInfo()
                    .WithNumberOfChunks(numberOfChunks).WithChunkSize(chunkSize).Build();
                builder.WithInfo(this.info);
                builder.WithRestrictions(this.restrictions);
            }
            // Example: Size 10 with chunkSize 4 gives 3 chunks; chunk 0 copies bytes 0-3, chunk 1
            // bytes 4-7, and chunk 2 has length min(4, 10-8) = 2, covering bytes 8-9. The length
            // comes from Info.Size, not Value.Length, so Array.Copy throws if Size exceeds the
            // array.
            int length = Math.Min(chunkSize, this.info.Size - (chunkNumber * chunkSize));
            byte[] chunk = new byte[length];
            Array.Copy(this.value, chunkNumber * chunkSize, chunk, 0, length);
            builder.WithValue(chunk);
            SetKeyValueParameters nextChunk = builder.Build();
            nextChunk.chunkNumber = chunkNumber;
            // The handler receives the full parameters, the caller's previous hash and only this
            // chunk's bytes.
            nextChunk.checksum = hashingAlgorithmHandler(this, previousHash, chunk);
            return nextChunk;
        }

        internal int GetNumberOfChunks(int chunkSize)
        {
            // Integer division rounded up: Size 10 with chunkSize 4 gives 2 with remainder 2, so 3
            // chunks; Size 8 gives exactly 2.
            int numberOfChunks = this.info.Size / chunkSize;
            if (this.info.Size % chunkSize != 0)
            {
                ++numberOfChunks;
            }
            return numberOfChunks;
        }

        /// <summary>
        /// Value, chunk number and checksum are not listed.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "Path", this.Path).Append(",");
            StringUtil.Append(builder, "Key", this.Key).Append(",");
            StringUtil.Append(builder, "Info", this.Info).Append(",");
            StringUtil.Append(builder, "Restrictions", this.Restrictions);
            builder.Append("]");
            return builder.ToString();
        }

        public static Builder NewSetKeyValueParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string path;
            internal string key;
            internal byte[] value;
            internal KeyValueInfo info;
            internal KeyValueInfo.Builder infoBuilder;
            internal Restrictions restrictions;

            internal Builder()
            {
            }

            public Builder WithPath(string path)
            {
                this.path = path;
                return this;
            }

            public Builder WithKey(string key)
            {
                this.key = key;
                return this;
            }

            public Builder WithValue(byte[] value)
            {
                this.value = value;
                return this;
            }

            public Builder WithValue(byte[] value, string contentType)
            {
                // Reads value.Length, so a null array throws here. The size and content type go
                // into the info builder and are discarded if WithInfo supplies an explicit info.
                this.GetInfoBuilder().WithContentType(contentType).WithSize(value.Length);
                this.value = value;
                return this;
            }

            public Builder WithValueText(string value)
            {
                // Encoded as UTF-8, the encoding GetValueText decodes with.
                return this.WithValue(Encoding.UTF8.GetBytes(value), "text/plain");
            }

            public Builder WithValueJson<T>(T value)
            {
                // Serialised with Newtonsoft's default settings, then encoded as UTF-8 and tagged
                // application/json.
                return this.WithValue(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)),
                        "application/json");
            }

            public Builder WithExpireAt(DateTime expireAt)
            {
                this.GetInfoBuilder().WithExpireAt(expireAt);
                return this;
            }

            public Builder WithInfo(KeyValueInfo.Builder builder)
            {
                return this.WithInfo(builder.Build());
            }

            public Builder WithInfo(KeyValueInfo info)
            {
                this.info = info;
                return this;
            }

            public Builder WithRestrictions(Restrictions.Builder builder)
            {
                return this.WithRestrictions(builder.Build());
            }

            public Builder WithRestrictions(Restrictions restrictions)
            {
                this.restrictions = restrictions;
                return this;
            }

            public SetKeyValueParameters Build()
            {
                // An info given through WithInfo takes precedence: content type, size and expiry
                // gathered by the value methods or WithExpireAt are then ignored.
                if (this.info == null && this.infoBuilder != null)
                {
                    this.info = this.infoBuilder.Build();
                }
                return new SetKeyValueParameters(this);
            }

            private KeyValueInfo.Builder GetInfoBuilder()
            {
                if (this.infoBuilder == null)
                {
                    this.infoBuilder = KeyValueInfo.NewKeyValueInfo();
                }
                return this.infoBuilder;
            }
        }
    }
}
