// Stand-in for the BlueCloud back end: the state the areas share, users per tenant and the
// JWT access tokens issued to them. A plain sign-in stand-in, nothing more.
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
        }

        private readonly byte[] signingKey = RandomNumberGenerator.GetBytes(32);

        /// <summary>Every area locks on this while it reads or changes the state.</summary>
        public readonly object Gate = new object();

        public readonly List<Tenant> Tenants = new List<Tenant> { new Tenant { Name = "default" } };

        public readonly List<User> Users = new List<User>();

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
        /// A signed JWT (HS256) whose payload names the user and the tenant.
        /// </summary>
        public string IssueToken(User user)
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
            string unsigned = Base64Url("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Base64Url(payload.ToString(Newtonsoft.Json.Formatting.None));
            return unsigned + "." + Base64Url(HMACSHA256.HashData(signingKey, Encoding.ASCII.GetBytes(unsigned)));
        }

        /// <summary>
        /// The user whose valid token the Authorization header carries; 401 otherwise.
        /// </summary>
        public User Authenticate(HttpContext context)
        {
            string header = context.Request.Headers["Authorization"];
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
