using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore {

  /// <summary>
  /// Represents a single values and its metadata which was returned by a GET API call.
  /// </summary>
  public class GetKeyValueResult {

    //

    // Private Fields

    //

    private string path;

    private string key;

    private int? chunkNumber;

    private byte[] value;

    private string checksum;

    private KeyValueInfoResult info;

    //

    // Properties

    //

    /// <summary>
    /// Gets or sets the path.
    /// </summary>
    /// <value>
    /// The path.
    /// </value>
    public string Path {      
      get {
        return KeyValueStore.Path.Resolve(path).ToString();
      }
      set {
        this.path = value;
      }
    }

    /// <summary>
    /// Gets or sets the key.
    /// </summary>
    /// <value>
    /// The key.
    /// </value>
    public string Key {
      get {
        return key;
      }
      set {
        this.key = value;
      }
    }

    /// <summary>
    /// Gets or sets the chunk number.
    /// </summary>
    /// <value>
    /// The chunk number.
    /// </value>
    [JsonProperty]
    internal int? ChunkNumber {
      get {
        return chunkNumber;
      }
      set {
        this.chunkNumber = value;
      }
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public byte[] Value {
      get {
        return this.value;
      }
      set {
        this.value = value;
      }
    }

    /// <summary>
    /// Gets or sets the checksum.
    /// </summary>
    /// <value>
    /// The checksum.
    /// </value>
    [JsonProperty]
    internal string Checksum {
      get {
        return checksum;
      }
      set {
        this.checksum = value;
      }
    }

    /// <summary>
    /// Gets or sets the info.
    /// </summary>
    /// <value>
    /// The info.
    /// </value>
    public KeyValueInfoResult Info {
      get {
        return info;
      }
      set {
        this.info = value;
      }
    }

    internal bool HasInfo {
      get {
        return info != null;
      }
    }

    //

    // Methods

    //

    /// <returns>
    /// The value as text.
    /// </returns>
    public string GetValueText() {
      // Decoded as UTF-8, like GetValueJson.
      return Encoding.UTF8.GetString(value);
    }

    /// <returns>
    /// The value as json.
    /// </returns>
    public T GetValueJson<T>() {
      // A null value makes the decode fail.
      return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(value));
    }

    internal bool Process(GetKeyValueResult getKeyValueResult, KeyValueInfoResult info, string previousHash, HashingAlgorithmHandler hashingAlgorithmHandler) {
      // The handler's hash over this result, the previous hash and the chunk bytes has to equal
      // the checksum sent with the chunk. On a mismatch the method returns false and copies
      // nothing.
      if (!hashingAlgorithmHandler.Invoke(this, previousHash, getKeyValueResult.Value).Equals(getKeyValueResult.checksum)) {
        return false;
      }
      // The first chunk that passes brings the info and sets aside a buffer of Size bytes, which
      // later chunks fill.
      if (!HasInfo) {
        this.info = info;
        this.value = new byte[this.info.Size];
      }
      // An unchunked value is copied whole. Size is used as the length, so the incoming array has
      // to be at least that long.
      if (!info.HasChunkInfo) {
        Array.Copy(getKeyValueResult.value, 0, this.value, 0, info.Size);
      } else {
        int chunkNumber = getKeyValueResult.chunkNumber.Value;
        // The last chunk can be short. With Size 10 and ChunkSize 4, chunk 2 starts at 8 and
        // copies min(4, 10-8)=2 bytes.
        var realChunkSize = Math.Min(info.ChunkInfo.ChunkSize, info.Size - chunkNumber * info.ChunkInfo.ChunkSize);
        Array.Copy(getKeyValueResult.value, 0, this.value, chunkNumber * info.ChunkInfo.ChunkSize, realChunkSize);
      }
      return true;
    }

    //

    // Object

    //

    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.Append(GetType().FullName);
      builder.Append("[");
      StringUtil.Append(builder, "Path", Path).Append(",");
      StringUtil.Append(builder, "Key", Key).Append(",");
      StringUtil.Append(builder, "Info", Info);
      builder.Append("]");
      return builder.ToString();
    }
  }

  /// <summary>
  /// Only for deserialization.
  /// </summary>
  public class GetKeyValueInfoResult {
    /// <summary>
    /// This mirrors KeyValueInfoResult and is used only for deserialization.
    /// </summary>
    private string contentType;
    private int size;
    private ChunkInfoResult chunkInfo;
    private DateTime creationTime;
    private DateTime lastModifiedTime;
    private DateTime expireAt;

    private Dictionary<string, string> attributes;

    //
    // JSON
    //

    public string ContentType {
      get {
        return contentType;
      }
      set {
        this.contentType = value;
      }

    }
    public int Size {
      get {
        return size;
      }
      set {
        this.size = value;
      }
    }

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

    public DateTime CreationTime {
      get {
        return creationTime;
      }
      set {
        this.creationTime = value;
      }
    }
    public DateTime LastModifiedTime {
      get {
        return lastModifiedTime;
      }
      set {
        this.lastModifiedTime = value;
      }
    }
    public DateTime ExpireAt {
      get {
        return expireAt;
      }
      set {
        this.expireAt = value;
      }
    }

    // Replace: the getter hands out a throwaway map when none is set, which the reader would fill.
    [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public Dictionary<string, string> Attributes {
      get {
        // A missing attribute map reads as a new empty dictionary each time, so adding to what
        // comes back is lost.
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
      StringUtil.Append(builder, "ContentType", ContentType).Append(",");
      StringUtil.Append(builder, "Size", Size).Append(",");
      StringUtil.Append(builder, "CreationTime", CreationTime).Append(",");
      StringUtil.Append(builder, "LastModifiedTime", LastModifiedTime).Append(",");
      StringUtil.Append(builder, "ExpireAt", ExpireAt);
      builder.Append("]");
      return builder.ToString();
    }
  }
}
