using PrileNia.VRHub.Client.Utilities.Collections;
using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Mail {

  /// <summary>
  /// Provides functionalities to send a mail.
  /// </summary>
  public class SendMessageParameters {

    //

    // Private Fields

    //

    private string mailAccountName;

    private Template template;

    private Message message;

    //

    // Constructors

    //

    private SendMessageParameters(Builder builder) {
      this.mailAccountName = builder.mailAccountName;
      this.template = builder.template;
      // The template and message are the ones already built by their builders, and no copies are
      // made.
      this.message = builder.message;
    }

    //

    // Properties

    //

    /// <summary>
    /// Gets or sets the mail account name.
    /// </summary>
    /// <value>
    /// The mail account name.
    /// </value>
    [JsonProperty("mailAccountName")]
    public string MailAccountName {
      get {
        return mailAccountName;
      }
      set {
        this.mailAccountName = value;
      }
    }

    /// <summary>
    /// Gets or sets the template.
    /// </summary>
    /// <value>
    /// The template.
    /// </value>
    [JsonProperty("template")]
    public Template Template {
      get {
        return template;
      }
      set {
        this.template = value;
      }
    }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    /// <value>
    /// The message.
    /// </value>
    [JsonProperty("message")]
    public Message Message {
      get {
        return message;
      }
      set {
        this.message = value;
      }
    }



    //

    // Methods

    //

    /// <returns>
    /// A string representation of this parameters.
    /// </returns>
    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.Append(GetType().FullName);
      builder.Append("[");
      StringUtil.Append(builder, "MailAccountName", MailAccountName).Append(",");
      // A parameters object built without WithMessage shows an empty Message. Template is left out.
      StringUtil.Append(builder, "Message", Message);
      builder.Append("]");
      return builder.ToString();
    }

    /// <summary>
    /// Create new message parameters.
    /// </summary>
    /// <returns>
    /// New message parameters.
    /// </returns>
    public static Builder NewSendMessageParameters() {
      return new Builder();
    }

    //

    // Classes

    //

    /// <summary>
    /// A builder for message parameters.
    /// </summary>
    public class Builder {
      //

      // Constructors

      //

      internal string mailAccountName;

      internal Template template;

      internal Message message;

      /// <summary>
      /// Outside callers get a builder only through NewSendMessageParameters.
      /// </summary>
      internal Builder() { }

      //

      // Methods

      //

      /// <summary>
      /// Adds a new mail account name.
      /// </summary>
      /// <param name="mailAccountName">
      /// The new mail account name.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithMailAccountName(string mailAccountName) {
        this.mailAccountName = mailAccountName;
        return this;
      }

      /// <summary>
      /// Adds a new template.
      /// </summary>
      /// <param name="builder">
      /// The new template.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithTemplate(Template.Builder builder) {
        // Template and message builders are built at the moment they are passed, so changes made
        // to them later are lost unless they are passed again.
        this.template = builder.Build();
        return this;
      }

      /// <summary>
      /// Adds a new message.
      /// </summary>
      /// <param name="builder">
      /// The new message.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithMessage(Message.Builder builder) {
          // A second call replaces the message set earlier.
          this.message = builder.Build();
        return this;
      }

      /// <summary>
      /// Builds a new send message parameters.
      /// </summary>
      /// <returns>
      /// A new send message parameters.
      /// </returns>
      public SendMessageParameters Build() {
        return new SendMessageParameters(this);
      }
    }
  }
}
