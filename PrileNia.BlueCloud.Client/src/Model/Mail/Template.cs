using PrileNia.VRHub.Client.Utilities.Collections;
using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Mail {

  /// <summary>
  /// Template is used for both sending a mail and performing a push notification.
  /// </summary>
  public class Template {

    //

    // Private Fields

    //

    private string name;

    private Dictionary<string, string> attributes;

    //

    // Constructors

    //

    private Template(Builder builder) {
      this.name = builder.name;
      // The template shares the builder's dictionary, so attributes added through the builder
      // after Build also show up here.
      this.attributes = builder.attributes;
    }

    

    //

    // Properties

    //

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    [JsonProperty("name")]
    public string Name {
      get {
        return name;
      }
      set {
        this.name = value;
      }
    }

    /// <summary>
    /// Gets or sets the parameters.
    /// </summary>
    /// <value>
    /// The parameters.
    /// </value>
    [JsonProperty("attributes")]
    public Dictionary<string, string> Attributes {
      get {
        return attributes;
      }
      set {
        this.attributes = value;
      }
    }

    //

    // Methods

    //

    /// <returns>
    /// A string representation of this template.
    /// </returns>
    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.Append(GetType().FullName);
      builder.Append("[");
      StringUtil.Append(builder, "Name", Name).Append(",");
      builder.Append("Attributes=[");
      // When Attributes has been set to null, this loop fails.
      foreach (var attribute in attributes) {
        StringUtil.Append(builder, attribute.Key, attribute.Value);
        builder.Append(",");
      }
      // Each entry is followed by a comma, and the last one is then taken off, so {a,b} prints
      // "a=..,b=.." and no entries print "Attributes=[]".
      if (attributes.Count > 0) {
        builder.Remove(builder.Length - 1, 1);
      }
      builder.Append("]");
      builder.Append("]");
      return builder.ToString();
    }

    /// <summary>
    /// Create new template.
    /// </summary>
    /// <returns>
    /// New template.
    /// </returns>
    public static Builder NewTemplate() {
      return new Builder();
    }

    //

    // Classes

    //

    /// <summary>
    /// A builder for templates.
    /// </summary>
    public class Builder {

      //

      // Constructors

      //

      internal string name;

      internal Dictionary<string, string> attributes = new Dictionary<string, string>();

      internal Builder() { }

      //

      // Methods

      //

      /// <summary>
      /// Adds a new name.
      /// </summary>
      /// <param name="name">
      /// The new name.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithName(string name) {
        this.name = name;
        return this;
      }

      /// <summary>
      /// Adds a new attribute entry.
      /// </summary>
      /// <param name="attributeName">
      /// The new attribute name.
      /// </param>
      /// <param name="attributeValue">
      /// The new attribute value.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithAttribute(string attributeName, string attributeValue) {
        // The indexer overwrites an existing key, so the last value for a duplicate name wins. A
        // null name makes the dictionary throw.
        attributes[attributeName] = attributeValue;
        return this;
      }

      /// <summary>
      /// Adds multiple attributes.
      /// </summary>
      /// <param name="attributes">
      /// The new attributes.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithAttributes(Dictionary<string, string> attributes) {
        // The attributes are merged into the builder's own dictionary rather than replacing it.
        CollectionUtil.AddAll<string, string>(this.attributes, attributes);
        return this;
      }

      /// <summary>
      /// Builds a new template.
      /// </summary>
      /// <returns>
      /// A new template.
      /// </returns>
      public Template Build() {
        return new Template(this);
      }
    }
  }
}
