/*
 * Holds the outcome of a key-value search as two lists, matching paths and matching entries, where
 * each entry can carry metadata with nested chunk details and attributes. The nested classes are
 * plain property holders filled through their setters, and their path getters pass the stored text
 * through Path.Resolve, so callers always see a path with a leading slash. The outer ToString
 * builds one bracketed line from each nested object's ToString. Newtonsoft.Json attributes let
 * deserialization fill the internal ChunkInfo and swap in a fresh Attributes map instead of
 * merging into one.
 */
using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
    /// <summary>
    /// Search results: the matching paths and the matching entries.
    /// </summary>
    public class SearchKeyValuesResult
    {

        /// <summary>
        /// Both lists stay null until a setter assigns them, and ToString handles that case.
        /// </summary>
        private List<PathResult> paths;
        private List<KeyValueResult> keyValues;

        /// <summary>
        /// The setter keeps the list it is given rather than a copy, so later changes by the caller
        /// show through here.
        /// </summary>
        public List<PathResult> Paths
        {
            get => paths;
            set => paths = value;
        }

        public List<KeyValueResult> KeyValues 
        { 
            get => keyValues; 
            set => keyValues = value;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.GetType().FullName);
            builder.Append("[");
            builder.Append("Paths=[");
            // A list the response left out reads as empty.
            for (int i = 0; i < this.Paths?.Count; i++)
            {
                builder.Append(this.Paths[i].ToString());
                // Commas go only between items: with three paths, one follows items 0 and 1 but
                // not item 2.
                if (i != this.Paths.Count - 1)
                {
                    builder.Append(",");
                }
            }
            // This closes the Paths section, and the comma separates it from the KeyValues
            // section.
            builder.Append("]").Append(",");
            builder.Append("KeyValues=[");
            for (int i = 0; i < this.KeyValues?.Count; i++)
            {
                builder.Append(this.KeyValues[i].ToString());
                if (i != this.KeyValues.Count - 1)
                {
                    builder.Append(",");
                }
            }
            builder.Append("]");
            // This closes the outer bracket opened after the type name, giving
            // "Name[Paths=[...],KeyValues=[...]]".
            builder.Append("]");
            return builder.ToString();
        }

        public class PathResult
        {
            private string path;

            public string Path
            {
                // Normalised on each read, so a null or empty path reads as "/".
                get => Model.KeyValueStore.Path.Resolve(path).ToString();
                // The raw value is stored unchanged, so setting "a/b" keeps "a/b" in the field
                // while the getter returns "/a/b".
                set => this.path = value;
            }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(this.GetType().FullName);
                builder.Append("[");
                // This reads the normalised property, not the raw field, so a missing path prints
                // as "/".
                StringUtil.Append(builder, "Path", this.Path);
                builder.Append("]");
                return builder.ToString();
            }
        }

        public class KeyValueResult
        {
            private string path;
            private string key;
            private KeyValueInfoResult info;

            public string Path
            {
                // Normalised on read in the same way as PathResult.Path.
                get => Model.KeyValueStore.Path.Resolve(path).ToString();
                // As with PathResult, the stored text keeps its original form and only the getter
                // adds the leading slash.
                set => this.path = value;
            }

            public string Key
            {
                get => this.key;
                set => this.key = value;
            }

            public KeyValueInfoResult Info 
            { 
                // This can be null, which HasInfo reports.
                get => this.info;
                set => this.info = value;
            }

            /// <summary>
            /// Info is present only when requested with the "info" selector or the server sent it.
            /// </summary>
            internal bool HasInfo
            { 
                get => this.info != null;
            }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(this.GetType().FullName);
                builder.Append("[");
                StringUtil.Append(builder, "Path", this.Path).Append(",");
                StringUtil.Append(builder, "Key", this.Key).Append(",");
                // Unlike Path and Key, this passes an object rather than a string, so how it is
                // printed depends on StringUtil.Append and on the info object's own ToString.
                StringUtil.Append(builder, "Info", this.Info);
                builder.Append("]");
                return builder.ToString();
            }
        }

        public class KeyValueInfoResult
        {
            private string contentType;
            /// <summary>
            /// Size is an int, so a value is read as 0 when it was never set.
            /// </summary>
            private int size;
            private ChunkInfoResult chunkInfo;
            /// <summary>
            /// DateTime is a value type, so these three default to DateTime.MinValue rather than
            /// null when never set.
            /// </summary>
            private DateTime creationTime;
            private DateTime lastModifiedTime;
            private DateTime expireAt;
            private Dictionary<string, string> attributes;

            public string ContentType
            {
                get => this.contentType;
                set => this.contentType = value;
            }

            public int Size
            {
                get => this.size;
                set => this.size = value;
            }

            /// <summary>
            /// Internal, but marked so that JSON deserialization still fills it.
            /// </summary>
            [JsonProperty]
            internal ChunkInfoResult ChunkInfo
            {
                // Like KeyValueResult.Info, this stays null unless filled, which HasChunkInfo
                // reports.
                get => this.chunkInfo;
                set => this.chunkInfo = value;
            }

            internal bool HasChunkInfo
            {
                get => this.chunkInfo != null;
            }

            public DateTime CreationTime
            {
                get => this.creationTime;
                set => this.creationTime = value;
            }

            public DateTime LastModifiedTime
            {
                get => this.lastModifiedTime;
                set => this.lastModifiedTime = value;
            }

            public DateTime ExpireAt
            {
                get => this.expireAt;
                set => this.expireAt = value;
            }

            // Replace: the getter hands out a throwaway map when none is set, which the reader would fill.
            [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
            public Dictionary<string, string> Attributes
            {
                // Reads as an empty map when absent; changes to that empty map are not kept.
                get => attributes ?? new Dictionary<string, string>();
                // Assigning null is allowed, and from then on each read of Attributes gives a new
                // empty map.
                set => attributes = value;
            }

            public override string ToString()
            {
                // ChunkInfo and Attributes are left out of this text, so two results that differ
                // only in those print the same.
                StringBuilder builder = new StringBuilder();
                builder.Append(this.GetType().FullName);
                builder.Append("[");
                StringUtil.Append(builder, "ContentType", this.ContentType).Append(",");
                StringUtil.Append(builder, "Size", this.Size).Append(",");
                StringUtil.Append(builder, "CreationTime", this.CreationTime).Append(",");
                StringUtil.Append(builder, "LastModifiedTime", this.LastModifiedTime).Append(",");
                // No comma follows the last field, which keeps the output in the same
                // "Name[a,b,...]" shape as the other ToString methods.
                StringUtil.Append(builder, "ExpireAt", this.ExpireAt);
                builder.Append("]");
                return builder.ToString();
            }
        }
    }
}
