using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore {

  /// <summary>
  /// Represents meta data of a single value.
  /// </summary>
  /// <remarks>
  /// Only for deserialization.
  /// </remarks>
  public class KeyValueInfoResult {

    //

    // Private Fields

    //

    private string contentType;

    /// <summary>
    /// Size is the total length in bytes of the whole value, and it sets the size of the reassembly
    /// buffer.
    /// </summary>
    private int size;

    private ChunkInfoResult chunkInfo;

    private DateTime creationTime;

    private DateTime lastModifiedTime;

    private DateTime expireAt;

    private Dictionary<string, string> attributes;

    //

    // Properties

    //

    /// <summary>
    /// Gets or sets the content type.
    /// </summary>
    /// <value>
    /// The content type.
    /// </value>
    public string ContentType {
      get {
        return contentType;
      }
      set {
        this.contentType = value;
      }
    }

    /// <summary>
    /// Gets or sets the size.
    /// </summary>
    /// <value>
    /// The size.
    /// </value>
    public int Size {
      get {
        return size;
      }
      set {
        this.size = value;
      }
    }

    /// <summary>
    /// Gets or sets the chunk info.
    /// </summary>
    /// <value>
    /// The chunk info.
    /// </value>
    [JsonProperty]
    internal ChunkInfoResult ChunkInfo {
      get {
        return chunkInfo;
      }
      set {
        this.chunkInfo = value;
      }
    }

    internal bool HasChunkInfo {
      get {
        return chunkInfo != null;
      }
    }

    /// <summary>
    /// Gets or sets the creation time.
    /// </summary>
    /// <value>
    /// The creation time.
    /// </value>
    public DateTime CreationTime {
      get {
        return creationTime;
      }
      set {
        this.creationTime = value;
      }
    }

    /// <summary>
    /// Gets or sets the last modified time.
    /// </summary>
    /// <value>
    /// The last modified time.
    /// </value>
    public DateTime LastModifiedTime {
      get {
        return lastModifiedTime;
      }
      set {
        this.lastModifiedTime = value;
      }
    }

    /// <summary>
    /// Gets or sets the expiration time.
    /// </summary>
    /// <value>
    /// The expiration time.
    /// </value>
    public DateTime ExpireAt {
      get {
        return expireAt;
      }
      set {
        this.expireAt = value;
      }
    }

    /// <summary>
    /// Gets or sets the attributes.
    /// </summary>
    /// <value>
    /// The attributes.
    /// </value>
    // Replace: the getter hands out a throwaway map when none is set, which the reader would fill.
    [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public Dictionary<string, string> Attributes {
      get {
        // A null map reads as a new empty dictionary each time, so changes to that returned
        // dictionary are not kept.
        return attributes ?? new Dictionary<string, string>();
      }
      set {
        this.attributes = value;
      }
    }

    //

    // Object

    //
    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.Append(GetType().FullName);
      builder.Append("[");
      // Attributes and chunk info are left out of ToString.
      StringUtil.Append(builder, "ContentType", contentType).Append(",");
      StringUtil.Append(builder, "Size", size).Append(",");
      StringUtil.Append(builder, "CreationTime", creationTime).Append(",");
      StringUtil.Append(builder, "LastModifiedTime", lastModifiedTime).Append(",");
      StringUtil.Append(builder, "ExpireAt", expireAt);
      builder.Append("]");
      return builder.ToString();
    }
  }
}
