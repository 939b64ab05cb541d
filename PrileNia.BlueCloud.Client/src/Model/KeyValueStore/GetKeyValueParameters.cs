using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore {

  /// <summary>
  /// Provides functionalities to identify values.
  /// </summary>
  public class GetKeyValueParameters {

    //

    // Private Fields

    //

    private string path;

    private string key;

    private int? chunkNumber;

    //

    // Constructors

    //

    private GetKeyValueParameters(Builder builder) {
      // chunkNumber is left null here and is set only through GetNextChunk.
      this.path = builder.path;
      this.key = builder.key;
    }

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

    internal int? ChunkNumber {
      get {
        return chunkNumber;
      }
      set {
        this.chunkNumber = value;
      }
    }

    //

    // Methods

    //

    internal bool HasNextChunk(int chunkNumber, int numberOfChunks) {
      // Chunk numbers start at 0, so with 3 chunks the numbers 0, 1 and 2 pass and 3 stops.
      return chunkNumber < numberOfChunks;
    }

    internal GetKeyValueParameters GetNextChunk(int chunkNumber) {
      // Chunk 0 reuses this request as it is, so its chunkNumber stays as it was, null for a first
      // request.
      if(chunkNumber == 0) {
        return this;
      }
      // A later chunk gets a new request with the raw path and the key copied over, so the
      // original stays unchanged.
      Builder builder = NewGetKeyValueParameters();
      builder.WithPath(path);
      builder.WithKey(key);
      GetKeyValueParameters getKeyValueParameters = builder.Build();
      getKeyValueParameters.chunkNumber = chunkNumber;
      return getKeyValueParameters;
    }

    /// <returns>
    /// A string representation of these parameters.
    /// </returns>
    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.Append(GetType().FullName);
      builder.Append("[");
      // ToString prints the raw path, and the chunk number is left out.
      StringUtil.Append(builder, "Path", path).Append(",");
      StringUtil.Append(builder, "Key", Key);
      builder.Append("]");
      return builder.ToString();
    }

    /// <summary>
    /// Create new key value parameters.
    /// </summary>
    /// <returns>
    /// New key value parameters.
    /// </returns>
    public static Builder NewGetKeyValueParameters() {
      return new Builder();
    }

    //

    // Classes

    //

    /// <summary>
    /// A builder for key value parameters.
    /// </summary>
    public class Builder {

      //

      // Constructors

      //

      internal string path;

      internal string key;

      /// <summary>
      /// Both fields start as null, and Build checks nothing.
      /// </summary>
      internal Builder() { }

      //

      // Methods

      //

      /// <summary>
      /// Adds a new path.
      /// </summary>
      /// <param name="path">
      /// The new path.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithPath(string path) {
        this.path = path;
        return this;
      }

      /// <summary>
      /// Adds a new Key.
      /// </summary>
      /// <param name="key">
      /// The new Key.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithKey(string key) {
        this.key = key;
        return this;
      }

      /// <summary>
      /// Builds a new get key value parameters.
      /// </summary>
      /// <returns>
      /// A new get key value parameters.
      /// </returns>
      public GetKeyValueParameters Build() {
        return new GetKeyValueParameters(this);
      }
    }
  }
}
