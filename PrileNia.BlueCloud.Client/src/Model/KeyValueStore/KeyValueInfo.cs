/*
 * Describes a stored value's metadata (content type, byte size, optional expiry, free-form
 * attributes and internal chunking details) and maps it to JSON with Newtonsoft, leaving out
 * optional fields that are null. Instances come from the nested Builder, whose fields the private
 * constructor copies. ChunkInfo is not one of those fields: it starts null and is assigned later
 * through its internal setter when SetKeyValueParameters splits an upload into chunks.
 */
using PrileNia.BlueCloud.Client.Converter;
using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
    public class KeyValueInfo
    {
        private string contentType;
        private int size;
        private ChunkInfo chunkInfo;
        private Nullable<DateTime> expireAt;
        private Dictionary<string, string> attributes;

        /// <summary>
        /// Takes the builder's attributes dictionary by reference, so later WithAttribute calls on
        /// the same builder also change this instance.
        /// </summary>
        private KeyValueInfo(Builder builder)
        {
            this.contentType = builder.contentType;
            this.size = builder.size;
            this.expireAt = builder.expireAt;
            this.attributes = builder.attributes;
        }

        [JsonProperty("contentType")]
        public string ContentType
        {
            get => this.contentType;
            set => this.contentType = value;
        }

        [JsonProperty("size")]
        public int Size
        {
            get => this.size;
            set => this.size = value;
        }

        /// <summary>
        /// Internal, so only the library's chunked upload assigns it; for a value sent in one chunk
        /// it stays null and is left out of the JSON.
        /// </summary>
        [JsonProperty("chunkInfo", NullValueHandling = NullValueHandling.Ignore)]
        internal ChunkInfo ChunkInfo
        {
            get => this.chunkInfo;
            set => this.chunkInfo = value;
        }

        [JsonProperty("expireAt", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public Nullable<DateTime> ExpireAt
        {
            get => this.expireAt;
            set => this.expireAt = value;
        }

        [JsonProperty("attributes", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Attributes
        {
            // When nothing was set, each read returns a new empty dictionary. The getter never
            // yields null, so the JSON carries an empty "attributes" object instead of omitting
            // it, and entries added to that returned dictionary are lost.
            get => attributes ?? new Dictionary<string, string>();
            set => attributes = value;
        }

        /// <summary>
        /// Lists only the content type, size and expiry; attributes and chunk details are not
        /// shown.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "ContentType", this.ContentType).Append(",");
            StringUtil.Append(builder, "Size", this.Size).Append(",");
            StringUtil.Append(builder, "ExpireAt", this.ExpireAt);
            builder.Append("]");
            return builder.ToString();
        }

        public static Builder NewKeyValueInfo()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string contentType;
            internal int size;
            internal Nullable<DateTime> expireAt;
            internal Dictionary<string, string> attributes;

            internal Builder()
            {
            }

            public Builder WithContentType(string contentType)
            {
                this.contentType = contentType;
                return this;
            }

            public Builder WithSize(int size)
            {
                this.size = size;
                return this;
            }

            public Builder WithExpireAt(DateTime expireAt)
            {
                this.expireAt = expireAt;
                return this;
            }

            /// <summary>
            /// Creates the dictionary on first use; a repeated name overwrites the earlier value
            /// instead of throwing.
            /// </summary>
            public Builder WithAttribute(string name, string value)
            {
                if (this.attributes == null)
                {
                    this.attributes = new Dictionary<string, string>();
                }
                this.attributes[name] = value;
                return this;
            }

            /// <summary>
            /// Replaces any attributes added so far and keeps the caller's dictionary itself, so a
            /// later WithAttribute call writes into the caller's object.
            /// </summary>
            public Builder WithAttributes(Dictionary<string, string> attributes)
            {
                this.attributes = attributes;
                return this;
            }

            public KeyValueInfo Build()
            {
                return new KeyValueInfo(this);
            }
        }
    }
}
