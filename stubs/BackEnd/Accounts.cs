// Stand-in for the BlueCloud back end: sign-up, verification, password reset and sign-in.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.BackEnd
{
    internal static class Accounts
    {
        public static void Map(WebApplication app, State state)
        {
        }
    }
}
