using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore {

  /// <summary>
  /// This is a deserialization-only form of the chunk layout, read from the info that comes back.
  /// It has the same two numbers as ChunkInfo but no builder.
  /// </summary>
  internal class ChunkInfoResult {

    private int numberOfChunks;

    private int chunkSize;

    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.Append(GetType().FullName);
      builder.Append("[");
      StringUtil.Append(builder, "NumberOfChunks", NumberOfChunks).Append(",");
      StringUtil.Append(builder, "ChunkSize", ChunkSize);
      builder.Append("]");
      return builder.ToString();
    }

    //

    // JSON

    //

    /// <summary>
    /// Gets or sets the number of chunks.
    /// </summary>
    /// <value>
    /// The number of chunks.
    /// </value>
    [JsonProperty]
    internal int NumberOfChunks {
      get {
        return numberOfChunks;
      }
      set {
        this.numberOfChunks = value;
      }
    }

    /// <summary>
    /// Gets or sets the size of the chunks.
    /// </summary>
    /// <value>
    /// The size of the chunks.
    /// </value>
    [JsonProperty]
    internal int ChunkSize {
      get {
        return chunkSize;
      }
      set {
        this.chunkSize = value;
      }
    }

  }
  /// <summary>
  /// This is the chunk layout built in the client. The same number of chunks and chunk size are
  /// kept as in ChunkInfoResult.
  /// </summary>
  internal class ChunkInfo {

    //

    // Private Fields

    //

    private int numberOfChunks;

    private int chunkSize;

    //

    // Constructors

    //

    private ChunkInfo(Builder builder) {
      this.numberOfChunks = builder.numberOfChunks;
      this.chunkSize = builder.chunkSize;
    }

    //

    // Methods

    //

    /// <returns>
    /// A string representation of this chunk info.
    /// </returns>
    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.Append(GetType().FullName);
      builder.Append("[");
      StringUtil.Append(builder, "NumberOfChunks", NumberOfChunks).Append(",");
      StringUtil.Append(builder, "ChunkSize", ChunkSize);
      builder.Append("]");
      return builder.ToString();
    }

    /// <summary>
    /// Create new chunk info.
    /// </summary>
    /// <returns>
    /// New chunk info.
    /// </returns>
    internal static Builder NewChunkInfo() {
      return new Builder();
    }

    //

    // JSON

    //

    /// <summary>
    /// Gets or sets the number of chunks.
    /// </summary>
    /// <value>
    /// The number of chunks.
    /// </value>
    [JsonProperty("numberOfChunks")]
    internal int NumberOfChunks {
      get {
        return numberOfChunks;
      }
      set {
        this.numberOfChunks = value;
      }
    }

    /// <summary>
    /// Gets or sets the size of the chunks.
    /// </summary>
    /// <value>
    /// The size of the chunks.
    /// </value>
    [JsonProperty("chunkSize")]
    internal int ChunkSize {
      get {
        return chunkSize;
      }
      set {
        this.chunkSize = value;
      }
    }

    //

    // Classes

    //

    /// <summary>
    /// A builder for chunk infos.
    /// </summary>
    internal class Builder {

      //

      // Constructors

      //

      internal int numberOfChunks;

      internal int chunkSize;

      /// <summary>
      /// The builder is internal as well, so only this assembly builds chunk infos.
      /// </summary>
      internal Builder() { }

      //

      // Methods

      //

      /// <summary>
      /// Adds the number of chunks.
      /// </summary>
      /// <param name="numberOfChunks">
      /// The number of chunks.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      internal Builder WithNumberOfChunks(int numberOfChunks) {
        this.numberOfChunks = numberOfChunks;
        return this;
      }

      /// <summary>
      /// Adds the chunk size.
      /// </summary>
      /// <param name="chunkSize">
      /// The chunk size.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      internal Builder WithChunkSize(int chunkSize) {
        this.chunkSize = chunkSize;
        return this;
      }

      /// <summary>
      /// Builds a new chunk info.
      /// </summary>
      /// <returns>
      /// A new chunk info.
      /// </returns>
      internal ChunkInfo Build() {
        return new ChunkInfo(this);
      }
    }
  }
}
