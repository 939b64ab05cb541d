/*
 * Holds the access token and token type returned by a sign-in, and joins them into one
 * Authorization value; both fields start null and are set only through their setters.
 */
using PrileNia.VRHub.Client.Utilities;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Authorization
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class SignInResult
    {
        private string accessToken;
        private string tokenType;
        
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
            // Joins type and token with one space, so "Bearer" and "abc" give "Bearer abc"; a null
            // part becomes empty, so two nulls give " ".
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
            // Only the two stored fields are listed; Authorization is derived from them.
            sb.Append("[");
            StringUtil.Append(sb, "AccessToken", AccessToken).Append(",");
            StringUtil.Append(sb, "TokenType", TokenType);
            sb.Append("]");
            return sb.ToString();
        }
    }
}
