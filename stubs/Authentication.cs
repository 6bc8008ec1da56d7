// A plain stand-in for Unity's sign-in service (Unity.Services.Authentication) so these scripts run
// here: anonymous sign-in gives each profile of the process its own random player id.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new();
        internal string profile = "default";
        private readonly Dictionary<string, string> playerIds = new();

        public bool IsSignedIn => playerIds.ContainsKey(profile);
        public string PlayerId => playerIds.GetValueOrDefault(profile);

        public Task SignInAnonymouslyAsync()
        {
            playerIds[profile] = Guid.NewGuid().ToString("N")[..20];
            return Task.CompletedTask;
        }
    }
}
