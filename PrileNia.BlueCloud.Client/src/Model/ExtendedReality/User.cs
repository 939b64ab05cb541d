/*
 * Holds a user's id, name and email as plain settable strings with no JSON attributes, so Json.NET
 * matches them by property name.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
    public class User
    {

        private string id ;
        private string name ;
        private string email ;

        public string Id 
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public string Name 
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public string Email 
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
            }
        }

        /// <summary>
        /// Prints the type name and then Id, Name and Email in that order, comma-separated inside
        /// brackets. Unlike the passcode in the passcode classes, the email is written out
        /// unmasked.
        /// </summary>
        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            StringUtil.Append(resultBuilder, "Id", this.Id).Append(",");
            StringUtil.Append(resultBuilder, "Name", this.Name).Append(",");
            StringUtil.Append(resultBuilder, "Email", this.Email);
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }
    }
}
