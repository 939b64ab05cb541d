using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Mail {

  /// <summary>
  /// Mail content (i.e. mail body).
  /// </summary>
  public class Content {

    //

    // Private Fields

    //

    private string type;

    private string disposition;

    private string fileName;

    private byte[] data;

    //

    // Constructors

    //

    private Content(Builder builder) {
      // The builder's byte array is taken by reference, so later changes to that array show up in
      // this content.
      this.type = builder.type;
      this.disposition = builder.disposition;
      this.fileName = builder.fileName;
      this.data = builder.data;
    }

    //

    // Properties

    //

    /// <summary>
    /// Gets or sets content type.
    /// </summary>
    /// <value>
    /// Content type.
    /// </value>
    [JsonProperty("type")]
    public string Type {
      get {
        return type;
      }
      // Public setters let the serializer and callers change a built content, so Build does not
      // freeze the values.
      set {
        this.type = value;
      }
    }

    /// <summary>
    /// Gets or sets dispotion.
    /// </summary>
    /// <value>
    /// The dispotion.
    /// </value>
    [JsonProperty("disposition")]
    public string Disposition {
      get {
        return disposition;
      }
      set {
        this.disposition = value;
      }
    }

    /// <summary>
    /// Gets or sets the file name.
    /// </summary>
    /// <value>
    /// The name of the file.
    /// </value>
    [JsonProperty("fileName")]
    public string FileName {
      get {
        return fileName;
      }
      set {
        this.fileName = value;
      }
    }

    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    /// <value>
    /// The raw attachment.
    /// </value>
    [JsonProperty("data")]
    public byte[] Data {
      get {
        return data;
      }
      set {
        this.data = value;
      }
    }

    //

    // Methods

    //

    /// <returns>
    /// A string representation of this message content.
    /// </returns>
    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.Append(GetType().FullName);
      builder.Append("[");
      StringUtil.Append(builder, "Type", Type).Append(",");
      StringUtil.Append(builder, "Disposition", Disposition).Append(",");
      StringUtil.Append(builder, "FileName", FileName).Append(",");
      // ToString needs Type set: a content built without WithType makes this call fail. For
      // "text/html" the bytes are shown decoded as UTF-8 and every other type is shown as
      // "<BINARY>", so attachment bytes never reach the output.
      if (Type.Equals("text/html")) {
        StringUtil.Append(builder, "Data", System.Text.Encoding.UTF8.GetString(Data));
      } else {
        StringUtil.Append(builder, "Data", "<BINARY>");
      }
      builder.Append("]");
      return builder.ToString();
    }

    /// <summary>
    /// Create new message contents
    /// </summary>
    /// <returns></returns>
    public static Builder NewContent() {
      // The builder starts with every field null, and Build checks nothing, so a content can have
      // no type, disposition, file name or data.
      return new Builder();
    }

    //

    // Classes

    //

    /// <summary>
    /// A builder for content.
    /// </summary>
    public class Builder {
      //

      // Constructors

      //

      internal string type;

      internal string disposition;

      internal string fileName;

      internal byte[] data;

      /// <summary>
      /// The constructor is internal, so outside callers get a builder only through
      /// Content.NewContent.
      /// </summary>
      internal Builder() { }


      /// <summary>
      /// Adds a new content type.
      /// </summary>
      /// <param name="type">
      /// The new content type.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithType(string type) {
        // Each With call overwrites the earlier value, so calling it twice keeps the last one.
        this.type = type;
        return this;
      }

      /// <summary>
      /// Adds a new dispostion.
      /// </summary>
      /// <param name="disposition">
      /// The new dispostion.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithDisposition(string disposition) {
        this.disposition = disposition;
        return this;
      }

      /// <summary>
      /// Adds a new filename.
      /// </summary>
      /// <param name="fileName">
      /// The new filename.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithFileName(string fileName) {
        this.fileName = fileName;
        return this;
      }


      /// <summary>
      /// Adds new data.
      /// </summary>
      /// <param name="data">
      /// The new data.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithData(byte[] data) {
        // The array is stored as given, with no copy made.
        this.data = data;
        return this;
      }

      /// <summary>
      /// Builds a new message content instance.
      /// </summary>
      /// <returns>
      /// A new message content instance.
      /// </returns>
      public Content Build() {
        return new Content(this);
      }
    }
  }
}
