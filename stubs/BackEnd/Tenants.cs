// Stand-in for the BlueCloud back end: tenants (/v1/tenant). Availability and registration need
// no token. Registration makes the tenant, its admin user (verified, roles ADMIN and USER) and the
// admin's profile.
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    internal static class Tenants
    {
        public static void Map(WebApplication app, State state)
        {
            // ?tenantId=&tenantName=&name= -> {available}: no tenant has the id or one of the names.
            app.MapGet("/v1/tenant/checkTenantAvailability", async context =>
            {
                IQueryCollection query = context.Request.Query;
                string tenantId = query["tenantId"];
                string tenantName = query["tenantName"];
                string name = query["name"];
                bool available;
                lock (state.Gate)
                {
                    available = !state.Tenants.Any(t => t.Id.ToString() == tenantId || t.Name == tenantName || t.Name == name);
                }
                await BackEnd.Json(context, new JObject { ["available"] = available });
            });

            // {name, adminUser{name, email, password, fullname}, adminProfile{organization, department, location, function}}
            app.MapPost("/v1/tenant/register", async context =>
            {
                JObject body = await BackEnd.Body(context);
                JObject adminUser = body["adminUser"] as JObject ?? throw new Failure(400, "Missing 'adminUser'");
                lock (state.Gate)
                {
                    string name = Accounts.Required(body, "name");
                    if (state.Tenants.Any(t => t.Name == name))
                    {
                        throw new Failure(409, "Tenant '" + name + "' already exists");
                    }
                    State.Tenant tenant = new State.Tenant { Name = name };
                    State.User admin = Accounts.NewUser(state, tenant, new JObject
                    {
                        ["username"] = adminUser["name"],
                        ["email"] = adminUser["email"],
                        ["password"] = adminUser["password"],
                        ["fullname"] = adminUser["fullname"]
                    });
                    state.Tenants.Add(tenant);
                    admin.Verified = true;
                    admin.Roles.Insert(0, "ADMIN");
                    admin.Profile = Profiles.ToProfile(body["adminProfile"] as JObject ?? new JObject());
                }
                await BackEnd.Success(context, "Tenant registered");
            });
        }
    }
}
