using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore {

  /// <summary>
  /// Provides functionalities to identify values.
  /// </summary>
  public class DeleteKeyValueParameters {

    //

    // Private Fields

    //

    private string path;

    private string key;

    //

    // Constructors

    //

    private DeleteKeyValueParameters(Builder builder) {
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
        // The getter resolves the stored path on every read, while the setter stores the raw
        // value.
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

    //

    // Methods

    //

    /// <returns>
    /// A string representation of these parameters.
    /// </returns>
    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.Append(GetType().FullName);
      builder.Append("[");
      // ToString prints the resolved path.
      StringUtil.Append(builder, "Path", Path).Append(",");
      StringUtil.Append(builder, "Key", Key);
      builder.Append("]");
      return builder.ToString();
    }

    /// <summary>
    /// Create new delete key value parameters.
    /// </summary>
    /// <returns>
    /// New delete key value parameters.
    /// </returns>
    public static Builder NewDeleteKeyValueParameters() {
      return new Builder();
    }

    //

    // Classes

    //

    /// <summary>
    /// A builder for delete key value parameters.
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
      /// Builds a new delete key value parameters.
      /// </summary>
      /// <returns>
      /// A new delete key value parameters.
      /// </returns>
      public DeleteKeyValueParameters Build() {
        return new DeleteKeyValueParameters(this);
      }
    }
  }
}
