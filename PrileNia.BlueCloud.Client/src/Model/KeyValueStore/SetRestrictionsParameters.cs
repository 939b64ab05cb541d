/*
 * Models a request that changes the restrictions of one key: its owner, a global access right and
 * per-user rights. These three go into the JSON body, while the path and key are kept out of it.
 * Restrictions holds the same three values without a path or key. It can be embedded in a
 * set-value request or copied into this request through WithRestrictions. Both types are created
 * by nested Builders, which collect user entries into a list and hand that same list to the built
 * object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrileNia.VRHub.Client.Utilities;

using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
    public class SetRestrictionsParameters
    {
        private string path;
        private string key;
        private string ownerId;
        private GlobalAccessRights globalAccessRights;
        private List<UserAccess> userAccessList = new List<UserAccess>();

        /// <summary>
        /// Takes the builder's list instance, so user entries added to the same builder after Build
        /// also appear in this object.
        /// </summary>
        private SetRestrictionsParameters(Builder builder)
        {
            this.path = builder.path;
            this.key = builder.key;
            this.ownerId = builder.ownerId;
            this.globalAccessRights = builder.globalAccessRights;
            this.userAccessList = builder.userAccessList;
        }

        /// <summary>
        /// Excluded from the JSON body, but the getter still resolves it to a leading-slash form:
        /// "a" becomes "/a" and null becomes "/".
        /// </summary>
        [JsonIgnore]
        public string Path 
        { 
            get => Model.KeyValueStore.Path.Resolve(this.path).ToString();
            set => this.path = value;
        }

        [JsonIgnore]
        public string Key
        {
            get => this.key;
            set => this.key = value;
        }

        [JsonProperty("ownerId")]
        public string OwnerId
        {
            get => this.ownerId;
            set => this.ownerId = value;
        }

        /// <summary>
        /// Written as the enum member's name rather than its number; if never set, it holds the
        /// enum's default value.
        /// </summary>
        [JsonProperty("globalAccessRights")]
        [JsonConverter(typeof(StringEnumConverter))]
        public GlobalAccessRights GlobalAccessRights
        {
            get => this.globalAccessRights;
            set => this.globalAccessRights = value;
        }

        /// <summary>
        /// Left out of the JSON only when null; an empty list is sent as [].
        /// </summary>
        [JsonProperty("userAccessList", NullValueHandling = NullValueHandling.Ignore)]
        public List<UserAccess> UserAccessList
        {
            get => this.userAccessList;
            set => this.userAccessList = value;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "Path", this.Path).Append(",");
            StringUtil.Append(builder, "Key", this.Key).Append(",");
            StringUtil.Append(builder, "OwnerId", this.OwnerId).Append(",");
            StringUtil.Append(builder, "GlobalAccessRights", this.GlobalAccessRights).Append(",");
            builder.Append("UserAccessList=[");
            // Throws if UserAccessList was set to null; otherwise elements are separated by commas
            // with none after the last.
            for (int i = 0; i < this.UserAccessList.Count; i++)
            {
                builder.Append(this.UserAccessList[i]);
                if (i != this.UserAccessList.Count - 1)
                {
                    builder.Append(",");
                }
            }
            builder.Append("]");
            builder.Append("]");
            return builder.ToString();
        }

        public static Builder NewSetRestrictionsParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string path;
            internal string key;
            internal string ownerId;
            internal GlobalAccessRights globalAccessRights;
            internal List<UserAccess> userAccessList = new List<UserAccess>();

            internal Builder()
            {
            }

            public Builder WithPath(string path)
            {
                this.path = path;
                return this;
            }

            public Builder WithKey(string key)
            {
                this.key = key;
                return this;
            }

            public Builder WithOwnerId(string ownerId)
            {
                this.ownerId = ownerId;
                return this;
            }

            public Builder WithGlobalAccessRights(GlobalAccessRights globalAccessRights)
            {
                this.globalAccessRights = globalAccessRights;
                return this;
            }

            public Builder WithUserAccess(string userId, UserAccessRight userAccessRight)
            {
                return this.WithUserAccess(UserAccess.NewUserAccess().WithUserId(userId).WithUserAccessRight(userAccessRight));
            }

            public Builder WithUserAccess(UserAccess.Builder builder)
            {
                return this.WithUserAccess(builder.Build());
            }

            public Builder WithUserAccess(UserAccess userAccess)
            {
                this.userAccessList.Add(userAccess);
                return this;
            }

            /// <summary>
            /// Appends to the entries already added and never replaces them; a null list throws
            /// when enumerated.
            /// </summary>
            public Builder WithUserAccessList(List<UserAccess> userAccessList)
            {
                foreach (UserAccess userAccess in userAccessList)
                {
                    this.userAccessList.Add(userAccess);
                }
                return this;
            }

            /// <summary>
            /// Overwrites any owner and global right set earlier but appends the user entries, so
            /// entries from WithUserAccess calls remain alongside the copied ones.
            /// </summary>
            public Builder WithRestrictions(Restrictions restrictions)
            {
                return this.WithOwnerId(restrictions.OwnerId).WithGlobalAccessRights(restrictions.GlobalAccessRights).WithUserAccessList(restrictions.UserAccessList);
            }

            public Builder WithRestrictions(Restrictions.Builder builder)
            {
                return this.WithRestrictions(builder.Build());
            }

            public SetRestrictionsParameters Build()
            {
                return new SetRestrictionsParameters(this);
            }
        }
    }

    /// <summary>
    /// Holds an owner, a global access right and user entries under the same JSON names as the
    /// request above, for use as SetKeyValueParameters.Restrictions or as the source for
    /// WithRestrictions.
    /// </summary>
    public class Restrictions
    {
        private string ownerId;
        private GlobalAccessRights globalAccessRights;
        private List<UserAccess> userAccessList = new List<UserAccess>();

        /// <summary>
        /// Shares the builder's list, so later WithUserAccess calls on that builder change this
        /// instance too.
        /// </summary>
        private Restrictions(Builder builder)
        {
            this.ownerId = builder.ownerId;
            this.globalAccessRights = builder.globalAccessRights;
            this.userAccessList = builder.userAccessList;
        }

        [JsonProperty("ownerId")]
        public string OwnerId
        {
            get => this.ownerId;
            set => this.ownerId = value;
        }

        /// <summary>
        /// Serialised by member name, like the other enum fields in this file.
        /// </summary>
        [JsonProperty("globalAccessRights")]
        [JsonConverter(typeof(StringEnumConverter))]
        public GlobalAccessRights GlobalAccessRights
        {
            get => this.globalAccessRights;
            set => this.globalAccessRights = value;
        }

        [JsonProperty("userAccessList", NullValueHandling = NullValueHandling.Ignore)]
        public List<UserAccess> UserAccessList
        {
            get => this.userAccessList;
            set => this.userAccessList = value;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "OwnerId", this.OwnerId).Append(",");
            StringUtil.Append(builder, "GlobalAccessRights", this.GlobalAccessRights).Append(",");
            builder.Append("UserAccessList=[");
            for (int i = 0; i < this.UserAccessList.Count; i++)
            {
                builder.Append(this.UserAccessList[i]);
                if (i != this.UserAccessList.Count - 1)
                {
                    builder.Append(",");
                }
            }
            builder.Append("]");
            builder.Append("]");
            return builder.ToString();
        }

        public static Builder NewRestrictions()
        {
            return new Builder();
        }

        /// <summary>
        /// Unlike the request builder, it offers no method that takes a list, so entries are added
        /// one at a time.
        /// </summary>
        public class Builder
        {
            internal string ownerId;
            internal GlobalAccessRights globalAccessRights;
            internal List<UserAccess> userAccessList = new List<UserAccess>();

            internal Builder()
            {
            }

            public Builder WithOwnerId(string ownerId)
            {
                this.ownerId = ownerId;
                return this;
            }

            public Builder WithGlobalAccessRights(GlobalAccessRights globalAccessRights)
            {
                this.globalAccessRights = globalAccessRights;
                return this;
            }

            /// <summary>
            /// Shortcut that builds a UserAccess from the id and right and adds it to the list;
            /// duplicates are not checked.
            /// </summary>
            public Builder WithUserAccess(string userId, UserAccessRight userAccessRight)
            {
                return this.WithUserAccess(UserAccess.NewUserAccess().WithUserId(userId).WithUserAccessRight(userAccessRight));
            }

            public Builder WithUserAccess(UserAccess.Builder builder)
            {
                return this.WithUserAccess(builder.Build());
            }

            public Builder WithUserAccess(UserAccess userAccess)
            {
                this.userAccessList.Add(userAccess);
                return this;
            }

            public Restrictions Build()
            {
                return new Restrictions(this);
            }
        }
    }
}
