/*
 * Holds sign-up request data, built through a fluent nested Builder whose setters each return the
 * same builder so calls chain, ending in Build, which copies every field into a new instance. Only
 * username, email, password and fullname carry JSON property names. Tenant id and name are
 * excluded from JSON and come with Has... checks so callers can tell whether they were set.
 * ToString masks the password.
 */
using System;
using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;

namespace PrileNia.BlueCloud.Client.Model.Authorization
{
  public class SignUpParameters
  {
    /// <summary>
    /// Fluent builder obtained from NewSignUpParameters. Fields left unset keep their defaults
    /// (Guid.Empty, null), which the Has... properties on the built object detect.
    /// </summary>
    public class Builder 
    {
      internal Guid tenantId;
      internal string tenantName;
      internal string username;
      internal string email;
      internal string password;
      internal string fullname;
      
      /// <summary>
      /// Internal, so code outside the assembly gets a builder only through NewSignUpParameters.
      /// </summary>
      internal Builder()
      {
      }
      public Builder WithTenantId(Guid tenantId)
      {
        this.tenantId = tenantId;
        return this;
      }
      public Builder WithTenantName(string tenantName)
      {
        this.tenantName = tenantName;
        return this;
      }
      public Builder WithUsername(string username)
      {
        this.username = username;
        return this;
      }
      public Builder WithEmail(string email)
      {
        this.email = email;
        return this;
      }
  
      public Builder WithPassword(string password)
      {
        this.password = password;
        return this;
      }
      
      public Builder WithFullname(string fullname)
      {
        this.fullname = fullname;
        return this;
      }
      
      /// <summary>
      /// Each call creates a new instance from the builder's current values, so later changes to
      /// the builder do not affect instances already built.
      /// </summary>
      public SignUpParameters Build()
      {
        return new SignUpParameters(this);
      }
    }
    
    private Guid tenantId;
    private string tenantName;
    private string username;
    private string email;
    private string password;
    private string fullname;
    
   
    /// <summary>
    /// Private, so instances come only from Builder.Build.
    /// </summary>
    private SignUpParameters(Builder builder)
    {
      tenantId = builder.tenantId;
      tenantName = builder.tenantName;
      username = builder.username;
      email = builder.email;
      password = builder.password;
      fullname = builder.fullname;
    }
    
    /// <summary>
    /// True unless the tenant id is Guid.Empty, the default left when WithTenantId was never
    /// called.
    /// </summary>
    [JsonIgnore]
    public bool HasTenantId
    {
      get
      {
        return !tenantId.Equals(Guid.Empty);
      }
    }
    
    /// <summary>
    /// Ignored by JSON serialization, so the tenant id never appears in the serialized body.
    /// </summary>
    [JsonIgnore]
    public Guid TenantId
    {
      get
      {
        return tenantId;
      }
      set
      {
        tenantId = value;
      }
    }
    
    /// <summary>
    /// An empty string counts as set; only null reports false.
    /// </summary>
    [JsonIgnore]
    public bool HasTenantName
    {
      get
      {
        return tenantName != null;
      }
    }
    
    [JsonIgnore]
    public string TenantName
    {
      get
      {
        return tenantName;
      }
      set
      {
        tenantName = value;
      }
    }
    
    [JsonProperty("username")]
    public string Username
    {
      get
      {
        return username;
      }
      set
      {
        username = value;
      }
    }
    
    [JsonProperty("email")]
    public string Email
    {
      get
      {
        return email;
      }
      set
      {
        email = value;
      }
    }
  
    [JsonProperty("password")]
    public string Password
    {
      get
      {
        return password;
      }
      set
      {
        password = value;
      }
    }
    
    [JsonProperty("fullname")]
    public string Fullname
    {
      get
      {
        return fullname;
      }
      set
      {
        fullname = value;
      }
    }
    
    public override string ToString()
    {
      var stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append(GetType().FullName);
      stringBuilder.Append("[");
      // TenantId is printed even when it is Guid.Empty, so HasTenantId is the way to tell whether
      // one was set.
      StringUtil.Append(stringBuilder, "TenantId", TenantId).Append(",");
      StringUtil.Append(stringBuilder, "TenantName", TenantName).Append(",");
      StringUtil.Append(stringBuilder, "Username", Username).Append(",");
      StringUtil.Append(stringBuilder, "Email", Email).Append(",");
      // The literal "***" is appended in place of the password, so this string never contains it.
      StringUtil.Append(stringBuilder, "Password", "***").Append(",");
      StringUtil.Append(stringBuilder, "Fullname", Fullname);
      stringBuilder.Append("]");
      return stringBuilder.ToString();
    }
    
    public static Builder NewSignUpParameters()
    {
      return new Builder();
    }
  }
}
