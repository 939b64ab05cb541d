// Stand-in for the BlueCloud back end: feature flags (/v1/feature/{group}), read at start from
// features.json next to the program ({group: {feature: enabled}}).
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    internal static class Features
    {
        public static void Map(WebApplication app, State state)
        {
            JObject groups = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "features.json")));

            // -> {features: {name: {enabled}}}
            app.MapGet("/v1/feature/{featureGroupName}", async context =>
            {
                string name = (string)context.Request.RouteValues["featureGroupName"];
                if (!(groups[name] is JObject group))
                {
                    throw new Failure(404, "Unknown feature group '" + name + "'");
                }
                JObject features = new JObject();
                foreach (JProperty feature in group.Properties())
                {
                    features[feature.Name] = new JObject { ["enabled"] = (bool)feature.Value };
                }
                await BackEnd.Json(context, new JObject { ["features"] = features });
            });
        }
    }
}
