using PrileNia.VRHub.Client.Utilities;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.DeviceAuthorization
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class SignInResult
    {
        /// <summary>
        /// Null until the response sets it; HasAccessToken reports that state.
        /// </summary>
        private string accessToken;
        private string tokenType;
        
        /// <summary>
        /// Returns whether accessToken has been set with a value or not.
        /// </summary>
        public bool HasAccessToken
        {
            get { return null != this.accessToken; }
        }
        /// <summary>
        /// accessToken
        /// </summary>
        public string AccessToken
        {
            get { return this.accessToken; }
            set { this.accessToken = value; }
        }
        
        /// <summary>
        /// tokenType
        /// </summary>
        public string TokenType
        {
            get { return this.tokenType; }
            set { this.tokenType = value; }
        }
        
        /// <summary>
        /// authorization
        /// </summary>
        public string Authorization
        {
            // Joins the two values with one space, for example "Bearer abc" from "Bearer" and
            // "abc". A null part becomes empty, so with nothing set the result is a single space.
            get { return this.tokenType + " " + this.accessToken; }
        }

        /// <summary>
        /// Return the string presentation.
        /// </summary>
        /// <returns>String presentation.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            // The access token field and its trailing comma are written only when a token is
            // present; the token itself is not masked.
            StringUtil.Append(sb, HasAccessToken, innerSb => StringUtil.Append(innerSb, "AccessToken", AccessToken).Append(","));
            StringUtil.Append(sb, "TokenType", TokenType);
            sb.Append("]");
            return sb.ToString();
        }
    }
}
