// A plain stand-in for Unity's services core (Unity.Services.Core) so these scripts run here: the
// profile that initialisation chooses is the one that signs in.
using System.Threading.Tasks;
using Unity.Services.Authentication;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
        internal string profile = "default";

        public InitializationOptions SetProfile(string profile)
        {
            this.profile = profile;
            return this;
        }
    }

    public static class UnityServices
    {
        public static Task InitializeAsync(InitializationOptions options)
        {
            AuthenticationService.Instance.profile = options.profile;
            return Task.CompletedTask;
        }
    }
}
