using PrileNia.VRHub.Client.Utilities.Collections;
using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Mail {

  /// <summary>
  /// Provides functionalities to get the message and its attachments.
  /// </summary>
  /// <remarks>
  /// The message consists of a (HTML) mail body and a number of attachments.
  /// </remarks>
  public class Message {

    //

    // Private Fields

    //

    private string from;

    private string to;

    private string cc;

    private string bcc;

    private string subject;

    private string text;

    private List<Content> contents = new List<Content>();

    //

    // Constructors

    //

    private Message(Builder builder) {
      this.from = builder.from;
      this.to = builder.to;
      this.cc = builder.cc;
      this.bcc = builder.bcc;
      this.subject = builder.subject;
      this.text = builder.text;
      // The message copies the builder's list, so contents added through the builder after Build
      // don't show up in this message. A later WithHtml still rewrites the HTML content they share.
      this.contents = new List<Content>(builder.contents);
    }

    

    //

    // Properties

    //

    /// <summary>
    /// Gets or sets the from address.
    /// </summary>
    /// <value>
    /// The from address.
    /// </value>
    [JsonProperty("from")]
    public string From { 
      get {
        return from;
      }
      set {
        this.from = value;
      }
    }

    /// <summary>
    /// Gets or sets the to address(es).
    /// </summary>
    /// <value>
    /// The to address(es).
    /// </value>
    [JsonProperty("to")]
    public string To {
      get {
        return to;
      }
      set {
        this.to = value;
      }
    }

    /// <summary>
    /// Gets or sets the cc address(es).
    /// </summary>
    /// <value>
    /// The cc address(es).
    /// </value>
    [JsonProperty("cc")]
    public string Cc {
      get {
        return cc;
      }
      set {
        this.cc = value;
      }
    }

    /// <summary>
    /// Gets or sets the bcc address(es).
    /// </summary>
    /// <value>
    /// The bcc address(es).
    /// </value>
    [JsonProperty("bcc")]
    public string Bcc {
      get {
        return bcc;
      }
      set {
        this.bcc = value;
      }
    }

    /// <summary>
    /// Gets or sets the subject.
    /// </summary>
    /// <value>
    /// The subject.
    /// </value>
    [JsonProperty("subject")]
    public string Subject {
      get {
        return subject;
      }
      set {
        this.subject = value;
      }
    }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    /// <value>
    /// The text.
    /// </value>
    [JsonProperty("text")]
    public string Text {
      get {
        return text;
      }
      set {
        this.text = value;
      }
    }

    /// <summary>
    /// Gets or sets the message contents.
    /// </summary>
    /// <value>
    /// The message contents.
    /// </value>
    [JsonProperty("contents")]
    public List<Content> Contents {
      get {
        return contents;
      }
      set {
        this.contents = value;
      }
    }

    //

    // Methods

    //

    /// <returns>
    /// A string representation of this message.
    /// </returns>
    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.Append(GetType().FullName);
      builder.Append("[");
      StringUtil.Append(builder, "From", From).Append(",");
      // Bcc and Text are left out of ToString.
      StringUtil.Append(builder, "To", To).Append(",");
      StringUtil.Append(builder, "Cc", Cc).Append(",");
      StringUtil.Append(builder, "Subject", Subject).Append(",");
      builder.Append("Contents=[");
      // The commas go between items only, so an empty list prints "Contents=[]". A null entry in
      // the list makes this fail.
      for (int i = 0; i < Contents.Count; i++) {
        builder.Append(Contents[i].ToString());
        if (i != (Contents.Count - 1)) {
          builder.Append(",");
        }
      }
      builder.Append("]");
      builder.Append("]");
      return builder.ToString();
    }

    /// <summary>
    /// Create new message.
    /// </summary>
    /// <returns>
    /// Create new message.
    /// </returns>
    public static Builder NewMessage() {
      return new Builder();
    }

    //

    // Classes

    //

    /// <summary>
    /// A builder for messages.
    /// </summary>
    public class Builder {
      //

      // Constructors

      //

      internal string from;

      internal string to;

      internal string cc;

      internal string bcc;

      internal string subject;

      internal string text;

      internal List<Content> contents = new List<Content>();

      /// <summary>
      /// Outside callers get a builder only through Message.NewMessage.
      /// </summary>
      internal Builder() { }

      //

      // Methods

      //

      /// <summary>
      /// Adds a new from.
      /// </summary>
      /// <param name="from">
      /// The new from.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithFrom(string from) {
        this.from = from;
        return this;
      }

      /// <summary>
      /// Adds a new to.
      /// </summary>
      /// <param name="to">
      /// The new to.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithTo(string to) {
        this.to = to;
        return this;
      }

      /// <summary>
      /// Adds a new cc.
      /// </summary>
      /// <param name="cc">
      /// The new cc.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithCc(string cc) {
        this.cc = cc;
        return this;
      }

      /// <summary>
      /// Adds a new bcc.
      /// </summary>
      /// <param name="bcc">
      /// The new bcc.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithBcc(string bcc) {
        this.bcc = bcc;
        return this;
      }

      /// <summary>
      /// Adds a new subject.
      /// </summary>
      /// <param name="subject">
      /// The new subject.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithSubject(string subject) {
        this.subject = subject;
        return this;
      }

      /// <summary>
      /// Adds a new text.
      /// </summary>
      /// <param name="text">
      /// The new text.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithText(string text) {
        this.text = text;
        return this;
      }

      /// <summary>
      /// Adds a new html.
      /// </summary>
      /// <param name="html">
      /// The new html.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithHtml(string html) {
        // WithHtml reuses the first "text/html" content if there is one, so calling it twice
        // replaces the HTML body instead of adding a second body. A new body is appended to the
        // end of the contents list, after any attachments added earlier.
        Content content = GetContent("text/html");
        if (content == null) {
          content = Content.NewContent().WithType("text/html").Build();
          WithContent(content);
        }
        // The HTML is kept as UTF-8 bytes. A null html makes GetBytes fail before the list sees
        // any change beyond the empty body added above.
        content.Data = System.Text.Encoding.UTF8.GetBytes(html);
        // The plain text is the HTML with every tag removed by a non-greedy match, so "<b>Hi</b>
        // there" becomes "Hi there". Entities are left as they are, and a tag broken across lines
        // stays, because "." does not match a newline. This overwrites any text set earlier with
        // WithText, and a later WithText overwrites this in turn.
        return WithText(System.Text.RegularExpressions.Regex.Replace(html, "<.*?>", string.Empty));
      }


      //

      // Content

      //

      /// <summary>
      /// Adds a new content.
      /// </summary>
      /// <param name="content">
      /// The new content.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithContent(Content content) {
        // Duplicates and null are added as given, and the order of adding is kept in the list.
        contents.Add(content);
        return this;
      }

      /// <summary>
      /// Adds a new content.
      /// </summary>
      /// <param name="builder">
      /// The new content.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithContent(Content.Builder builder) {
        // The nested builder is built right away, so later calls on it do not change the content
        // added here.
        return WithContent(builder.Build());
      }


      //

      // Documents

      //

      /// <summary>
      /// Adds a new pdf document attachment.
      /// </summary>
      /// <param name="pdfFileName">
      /// The new pdf document.
      /// </param>
      /// <param name="data">
      /// The pdf file.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithAttachmentDocumentPDF(string pdfFileName, byte[] data) {
        // PDF documents always go out as an "ATTACHMENT" and never inline.
        return WithAttachment("application/pdf", data, "ATTACHMENT", pdfFileName);
      }

      //

      // Images

      //

      /// <summary>
      /// Adds a new jpg image attachment.
      /// </summary>
      /// <param name="jpgFileName">
      /// The new jpg image.
      /// </param>
      /// <param name="data">
      /// The jpg file.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithAttachmentImageJPG(string jpgFileName, byte[] data) {
        // Without the flag the image is sent as an "ATTACHMENT".
        return WithAttachmentImageJPG(jpgFileName, data, false);
      }

      /// <summary>
      /// Adds a new png image attachment.
      /// </summary>
      /// <param name="pngFileName">
      /// The new png image.
      /// </param>
      /// <param name="data">
      /// The png file.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithAttachmentImagePNG(string pngFileName, byte[] data) {
        return WithAttachmentImagePNG(pngFileName, data, false);
      }

      /// <summary>
      /// Adds a new jpg image attachment.
      /// </summary>
      /// <param name="jpgFileName">
      /// The new jpg image.
      /// </param>
      /// <param name="data">
      /// The jpg file.
      /// </param>
      /// <param name="inline">
      /// The indicator which shows whether the image is inline or not.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithAttachmentImageJPG(string jpgFileName, byte[] data, bool inline) {
        // The inline flag picks the "INLINE" disposition, otherwise "ATTACHMENT". The type sent is
        // "image/jpg" as written.
        return WithAttachment("image/jpg", data, inline ? "INLINE" : "ATTACHMENT", jpgFileName);
      }

      /// <summary>
      /// Adds a new png image attachment.
      /// </summary>
      /// <param name="pngFileName">
      /// The new png image.
      /// </param>
      /// <param name="data">
      /// The png file.
      /// </param>
      /// <param name="inline">
      /// The indicator which shows whether the image is inline or not.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithAttachmentImagePNG(string pngFileName, byte[] data, bool inline) {
        return WithAttachment("image/png", data, inline ? "INLINE" : "ATTACHMENT", pngFileName);
      }

      //

      // Generic

      //

      /// <summary>
      /// Adds a new attachment.
      /// </summary>
      /// <param name="contentType">
      /// The content type.
      /// </param>
      /// <param name="data">
      /// The file.
      /// </param>
      /// <param name="disposition">
      /// The disposition of the file.
      /// </param>
      /// <param name="fileName">
      /// The file name.
      /// </param>
      /// <returns>
      /// This builder instance.
      /// </returns>
      public Builder WithAttachment(string contentType, byte[] data, string disposition, string fileName) {
        // Every attachment becomes a separate content, even when the same file name is used again.
        return WithContent(Content.NewContent().WithType(contentType).WithData(data).WithDisposition(disposition).WithFileName(fileName));
      }

      /// <summary>
      /// Builds a new message.
      /// </summary>
      /// <returns>
      /// A new message.
      /// </returns>
      public Message Build() {
        return new Message(this);
      }

      /// <summary>
      /// The type is compared with ordinal, case-sensitive Equals, and the first match wins.
      /// Contents with a null Type are skipped.
      /// </summary>
      private Content GetContent(string contentType) {
        foreach (var content in contents) {
          if (contentType.Equals(content.Type)) {
            return content;
          }
        }
        return null;
      }
    }
  }
}
