// Stand-in for the BlueCloud back end: user profiles (/v1/profile/{username}), for a signed-in
// caller, within the caller's tenant.
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    internal static class Profiles
    {
        public static void Map(WebApplication app, State state)
        {
            // -> {organization, department, location, function}
            app.MapGet("/v1/profile/{username}", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    State.Profile profile = Users.Named(state, context).Profile;
                    answer = new JObject
                    {
                        ["organization"] = profile.Organization,
                        ["department"] = profile.Department,
                        ["location"] = profile.Location,
                        ["function"] = profile.Function
                    };
                }
                await BackEnd.Json(context, answer);
            });

            app.MapPut("/v1/profile/{username}", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    Users.Named(state, context).Profile = ToProfile(body);
                }
                await BackEnd.Success(context, "Profile saved");
            });
        }

        public static State.Profile ToProfile(JObject body)
        {
            return new State.Profile
            {
                Organization = (string)body["organization"],
                Department = (string)body["department"],
                Location = (string)body["location"],
                Function = (string)body["function"]
            };
        }
    }
}
