// A plain stand-in for Unity's Lobby service (Unity.Services.Lobbies) so these scripts run here:
// each lobby is a file in one folder under the temp folder, shared by every process on this
// machine, so two instances of the game meet. No network is used.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        public string Id { get; set; }
        public string LobbyCode { get; set; }
        public string Name { get; set; }
        public int MaxPlayers { get; set; }
        public List<Player> Players { get; set; } = new();
        public Dictionary<string, DataObject> Data { get; set; } = new();
    }

    public class Player
    {
        public string Id { get; set; }
    }

    public class DataObject
    {
        public enum VisibilityOptions { Public, Member, Private }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }

        public DataObject(VisibilityOptions visibility, string value)
        {
            Visibility = visibility;
            Value = value;
        }
    }
}

namespace Unity.Services.Lobbies
{
    public class CreateLobbyOptions
    {
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class UpdateLobbyOptions
    {
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message) { }
    }

    public static class Lobbies
    {
        public static LobbyService Instance => LobbyService.Instance;
    }

    public class LobbyService
    {
        public static LobbyService Instance { get; } = new();
        private static readonly string folder = Path.Combine(Path.GetTempPath(), "unity-lobbies");

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options)
        {
            string code = new(Enumerable.Range(0, 6).Select(_ => (char)('A' + System.Random.Shared.Next(26))).ToArray());
            return Write(new Lobby
            {
                Id = Guid.NewGuid().ToString("N"),
                LobbyCode = code,
                Name = lobbyName,
                MaxPlayers = maxPlayers,
                Players = { new Player { Id = AuthenticationService.Instance.PlayerId } },
                Data = options?.Data ?? new()
            });
        }

        public Task<Lobby> GetLobbyAsync(string lobbyId) => Task.FromResult(Read(lobbyId));

        /// <summary>
        /// Here the heartbeat only reads the lobby file, throwing LobbyServiceException when it is
        /// gone, and nothing ever expires; in the Lobby service a lobby left without heartbeats
        /// becomes inactive.
        /// </summary>
        public Task SendHeartbeatPingAsync(string lobbyId) => Task.FromResult(Read(lobbyId));

        public Task DeleteLobbyAsync(string lobbyId)
        {
            Read(lobbyId);
            File.Delete(PathOf(lobbyId));
            return Task.CompletedTask;
        }

        public Task RemovePlayerAsync(string lobbyId, string playerId)
        {
            Lobby lobby = Read(lobbyId);
            lobby.Players.RemoveAll(player => player.Id == playerId);
            return Write(lobby);
        }

        public Task<Lobby> JoinLobbyByCodeAsync(string lobbyCode)
        {
            if (!lobbyCode.All(char.IsAsciiLetterOrDigit))
            {
                throw new LobbyServiceException("Bad request: a lobby code holds letters and digits only");
            }
            Directory.CreateDirectory(folder);
            Lobby lobby = Directory.GetFiles(folder, "*.json").Select(f => Read(Path.GetFileNameWithoutExtension(f)))
                .FirstOrDefault(l => l.LobbyCode == lobbyCode) ?? throw new LobbyServiceException("Lobby not found");
            if (lobby.Players.Count >= lobby.MaxPlayers)
            {
                throw new LobbyServiceException("Lobby is full");
            }
            lobby.Players.Add(new Player { Id = AuthenticationService.Instance.PlayerId });
            return Write(lobby);
        }

        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options)
        {
            Lobby lobby = Read(lobbyId);
            foreach (KeyValuePair<string, DataObject> item in options.Data)
            {
                lobby.Data[item.Key] = item.Value;
            }
            return Write(lobby);
        }

        private static string PathOf(string lobbyId) => Path.Combine(folder, lobbyId + ".json");

        /// <summary>
        /// Every Data entry comes back to every caller whatever its Visibility, unlike the Lobby
        /// service, which shows Member data only to members and Private data only to the host.
        /// </summary>
        private static Lobby Read(string lobbyId) => File.Exists(PathOf(lobbyId))
            ? JsonSerializer.Deserialize<Lobby>(File.ReadAllText(PathOf(lobbyId)))
            : throw new LobbyServiceException("Lobby not found");

        // Written beside, then moved over, so another process never reads half a lobby.
        private static Task<Lobby> Write(Lobby lobby)
        {
            Directory.CreateDirectory(folder);
            string part = PathOf(lobby.Id) + "." + Environment.ProcessId;
            File.WriteAllText(part, JsonSerializer.Serialize(lobby));
            File.Move(part, PathOf(lobby.Id), true);
            return Task.FromResult(lobby);
        }
    }
}
