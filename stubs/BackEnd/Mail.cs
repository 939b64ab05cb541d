// Stand-in for the BlueCloud back end: sending mail (/v1/mail/send), for a signed-in caller. The
// message is written to the log and kept in memory (BackEnd.SentMail), not sent.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    internal static class Mail
    {
        public static void Map(WebApplication app, State state)
        {
            // {mailAccountName, template{name, attributes}, message{from, to, cc, bcc, subject, text,
            // contents[{type, disposition, fileName, data}]}}
            app.MapPost("/v1/mail/send", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    State.User user = state.Authenticate(context);
                    if (!(body["message"] is JObject) && !(body["template"] is JObject))
                    {
                        throw new Failure(400, "Missing 'message' or 'template'");
                    }
                    state.SentMail.Add(body);
                    Console.WriteLine("Mail from '{0}': {1}", user.Username, body.ToString(Formatting.None));
                }
                await BackEnd.Success(context, "Mail sent");
            });
        }
    }
}
