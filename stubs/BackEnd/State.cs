// Stand-in for the BlueCloud back end: the state the areas share, users per tenant (with their
// one-time codes and profiles), the JWT access tokens issued to them, and the mail sent. A plain
// stand-in, nothing more.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    public class State
    {
        public class Tenant
        {
            public Guid Id = Guid.NewGuid();
            public string Name;
        }

        public class User
        {
            public Guid Id = Guid.NewGuid();
            public Tenant Tenant;
            public string Username;
            public string Email;
            public string Password;
            public string Fullname;
            public bool Enabled;
            public List<string> Roles = new List<string>();

            /// <summary>False until the one-time code of the sign-up is given back.</summary>
            public bool Verified;

            /// <summary>The last one-time code issued (sign-up, re-verify, reset); null once used.</summary>
            public string Otp;

            public Profile Profile = new Profile();
        }

        public class Profile
        {
            public string Organization;
            public string Department;
            public string Location;
            public string Function;
        }

        private readonly byte[] signingKey = RandomNumberGenerator.GetBytes(32);

        /// <summary>Every area locks on this while it reads or changes the state.</summary>
        public readonly object Gate = new object();

        public readonly List<Tenant> Tenants = new List<Tenant> { new Tenant { Name = "default" } };

        public readonly List<User> Users = new List<User>();

        /// <summary>The bodies of the mail sent, oldest first (read by BackEnd.SentMail).</summary>
        public readonly List<JObject> SentMail = new List<JObject>();

        /// <summary>
        /// The tenant named by X-TenantId or X-Tenant, else the default one.
        /// </summary>
        public Tenant TenantOf(HttpContext context)
        {
            string id = context.Request.Headers["X-TenantId"];
            string name = context.Request.Headers["X-Tenant"];
            Tenant tenant = !string.IsNullOrEmpty(id) ? Tenants.FirstOrDefault(t => t.Id.ToString() == id)
                : !string.IsNullOrEmpty(name) ? Tenants.FirstOrDefault(t => t.Name == name)
                : Tenants[0];
            if (tenant == null)
            {
                throw new Failure(404, "Unknown tenant '" + (id ?? name) + "'");
            }
            return tenant;
        }

        public User FindUser(Tenant tenant, string usernameOrEmail)
        {
            return Users.FirstOrDefault(u => u.Tenant == tenant && (u.Username == usernameOrEmail || u.Email == usernameOrEmail));
        }

        /// <summary>
        /// A new six-digit one-time code for the user, written to the log instead of being mailed.
        /// </summary>
        public string IssueOtp(User user)
        {
            user.Otp = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            Console.WriteLine("One-time code for '{0}' <{1}> in tenant '{2}': {3}", user.Username, user.Email, user.Tenant.Name, user.Otp);
            return user.Otp;
        }

        /// <summary>
        /// For calls where the token is optional: the tenant named by the headers, else the
        /// tenant of the token when one is sent, else the default one.
        /// </summary>
        public Tenant TenantOfHeadersOrToken(HttpContext context)
        {
            bool named = !string.IsNullOrEmpty(context.Request.Headers["X-TenantId"]) || !string.IsNullOrEmpty(context.Request.Headers["X-Tenant"]);
            return named || string.IsNullOrEmpty(context.Request.Headers["Authorization"]) ? TenantOf(context) : Authenticate(context).Tenant;
        }

        /// <summary>
        /// A signed JWT (HS256) whose payload names the user and the tenant (and the device, for a
        /// device sign-in).
        /// </summary>
        public string IssueToken(User user, string deviceId = null)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JObject payload = new JObject
            {
                ["sub"] = user.Username,
                ["userId"] = user.Id.ToString(),
                ["email"] = user.Email,
                ["fullname"] = user.Fullname,
                ["tenantId"] = user.Tenant.Id.ToString(),
                ["tenantName"] = user.Tenant.Name,
                ["roles"] = new JArray(user.Roles),
                ["iat"] = now,
                ["exp"] = now + 3600
            };
            if (deviceId != null)
            {
                payload["deviceId"] = deviceId;
            }
            string unsigned = Base64Url("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Base64Url(payload.ToString(Newtonsoft.Json.Formatting.None));
            return unsigned + "." + Base64Url(HMACSHA256.HashData(signingKey, Encoding.ASCII.GetBytes(unsigned)));
        }

        /// <summary>
        /// The user whose valid token the Authorization header carries; 401 otherwise.
        /// </summary>
        public User Authenticate(HttpContext context)
        {
            return Authenticate((string)context.Request.Headers["Authorization"]);
        }

        /// <summary>
        /// The user whose valid token the Authorization value ("Bearer &lt;jwt&gt;") carries; 401 otherwise.
        /// </summary>
        public User Authenticate(string header)
        {
            string[] parts = header != null && header.StartsWith("Bearer ") ? header.Substring(7).Split('.') : new string[0];
            if (parts.Length != 3
                || Base64Url(HMACSHA256.HashData(signingKey, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]))) != parts[2])
            {
                throw new Failure(401, "Missing or invalid access token");
            }
            string padded = parts[1].Replace('-', '+').Replace('_', '/');
            JObject payload = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '='))));
            User user = Users.FirstOrDefault(u => u.Id.ToString() == (string)payload["userId"]);
            if (user == null || (long)payload["exp"] < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                throw new Failure(401, "Access token expired or its user is gone");
            }
            return user;
        }

        private static string Base64Url(string text)
        {
            return Base64Url(Encoding.UTF8.GetBytes(text));
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
