/*
 * Tests the room flow against the live lobby, relay and authentication services: create, join by
 * code, kick, leave, delete and start. Each fact clears RoomCreator's static lobbies, restarts the
 * program and opens the room scene. A second player is played by switching the services profile
 * with As. Every lobby made is recorded so Dispose can delete it. After any profile switch the
 * code returns to "device" before the UI acts. Waits of 2.1 s let the scene pick up changes made
 * through the services.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using Xunit;

// RoomCreator plays one player under the "device" profile; the other acts through the services.
public class RoomTests : IDisposable
{
    private readonly List<string> lobbies = new();

    public RoomTests()
    {
        // These static fields outlive a restart, so leftovers from an earlier fact would otherwise
        // carry into this one.
        RoomCreator.hostLobby = RoomCreator.guestLobby = null;
        Program.Start();
        Program.Run("click RoomButton");
        // The first fact asserts right after this short wait that the device player is already
        // signed in.
        Program.Run("wait 0.1");
    }

    public void Dispose()
    {
        // Deleting a lobby the fact already removed throws LobbyServiceException, which is ignored
        // so cleanup goes on to the remaining ids.
        foreach (string id in lobbies)
        {
            try { LobbyService.Instance.DeleteLobbyAsync(id).Wait(); } catch (LobbyServiceException) { }
        }
    }

    private static string As(string profile)
    {
        // Initializes under the given profile and signs in anonymously only if that profile is not
        // yet signed in, then returns its player id; the calls block on Wait.
        UnityServices.InitializeAsync(new InitializationOptions().SetProfile(profile)).Wait();
        if (!AuthenticationService.Instance.IsSignedIn)
        {
            AuthenticationService.Instance.SignInAnonymouslyAsync().Wait();
        }
        return AuthenticationService.Instance.PlayerId;
    }

    private Lobby CreateAs(string profile)
    {
        As(profile);
        // Two seats, with StartGame set to "0", the value the start fact later expects to change.
        Lobby lobby = LobbyService.Instance.CreateLobbyAsync("room", 2, new CreateLobbyOptions
        {
            Data = new() { { "StartGame", new DataObject(DataObject.VisibilityOptions.Member, "0") } }
        }).Result;
        // Recorded at once so Dispose still deletes the lobby if a later step fails.
        lobbies.Add(lobby.Id);
        // Switches back so the following UI steps act as the device player.
        As("device");
        return lobby;
    }

    private static string TextOf(string name) => Program.Find(name).GetComponent<TextMeshProUGUI>().text;

    private static RectTransform Background => (RectTransform)Program.Find("Background").transform;

    [Fact]
    public async Task HostCreatesARoomSeesTheGuestKicksAndDeletes()
    {
        Assert.True(AuthenticationService.Instance.IsSignedIn);
        string me = AuthenticationService.Instance.PlayerId;
        Program.Run("click CreateButton");
        Program.Run("wait 1");
        lobbies.Add(RoomCreator.hostLobby.Id);
        Assert.Matches("^[A-Z]{6}$", TextOf("Code"));
        // While in a room the background sits at y 0; after the room is deleted it returns to
        // −960.
        Assert.Equal(("Gracz " + me + "(ty)", "Usuń pokój", 0f), (TextOf("HostText"), TextOf("QuitText"), Background.offsetMin.y));

        string guest = As("guest");
        // The guest joins through the services with the code shown on screen. After switching
        // back, the 2.1 s wait lets the host view show the guest and shrink the start button to
        // 0.5.
        Lobbies.Instance.JoinLobbyByCodeAsync(TextOf("Code")).Wait();
        As("device");
        Program.Run("wait 2.1");
        Assert.Equal("Gracz " + guest, TextOf("GuestText"));
        Assert.Equal(0.5f, Program.Find("StartButton").transform.localScale.x);

        Program.Run("click KickButton");
        // After the kick only the host remains in the lobby.
        Assert.Single(LobbyService.Instance.GetLobbyAsync(RoomCreator.hostLobby.Id).Result.Players);

        string id = RoomCreator.hostLobby.Id;
        Program.Run("click QuitButton");
        Program.Run("wait 1");
        await Assert.ThrowsAsync<LobbyServiceException>(() => LobbyService.Instance.GetLobbyAsync(id));
        Assert.Equal(("", "", -960f), (TextOf("Code"), TextOf("HostText"), Background.offsetMin.y));
    }

    [Fact]
    public void GuestJoinsByCodeOrIsToldWhyNotAndLeaves()
    {
        // The first lobby is filled by the host and a third player, so its two seats are taken
        // before the device tries to join.
        Lobby full = CreateAs("host");
        As("third");
        Lobbies.Instance.JoinLobbyByCodeAsync(full.LobbyCode).Wait();
        Lobby lobby = CreateAs("host");

        // Lowercase input appears uppercased in the code field.
        Program.Run("type CodeInputField " + full.LobbyCode.ToLower());
        Assert.Equal(full.LobbyCode, TextOf("CodeInput"));
        Program.Run("click JoinButton");
        Assert.Equal("Pokój do którego próbujesz dołączyć jest pełny", TextOf("ErrorText"));
        // A well-formed unknown code, a code with a hyphen, and a five-letter prefix each give a
        // different outcome. The prefix leaves no error text and no joined lobby.
        Program.Run("type CodeInputField ZZZZZ9");
        Program.Run("click JoinButton");
        Assert.Equal("Pokój do którego prubujesz dołączyć nie istnieje", TextOf("ErrorText"));
        Program.Run("type CodeInputField ZZZZ-9");
        Program.Run("click JoinButton");
        Assert.Equal("Doszło do nieznandego błędu podaczas dołączania do pokoju", TextOf("ErrorText"));
        Program.Run("type CodeInputField " + lobby.LobbyCode[..5]);
        Program.Run("click JoinButton");
        Assert.Equal(("", null), (TextOf("ErrorText"), RoomCreator.guestLobby));

        Program.Run("type CodeInputField " + lobby.LobbyCode);
        Program.Run("click JoinButton");
        // Players[0] is the creating host; the device player is marked "(ty)".
        Assert.Equal(("Gracz " + lobby.Players[0].Id, "Gracz " + As("device") + "(ty)", "Opuść pokój"), (TextOf("HostText"), TextOf("GuestText"), TextOf("QuitText")));

        Program.Run("click QuitButton");
        Assert.Single(LobbyService.Instance.GetLobbyAsync(lobby.Id).Result.Players);
        Assert.Equal(("", "", null), (TextOf("Code"), TextOf("GuestText"), RoomCreator.guestLobby));
    }

    [Fact]
    public void GuestPollSeesBeingKickedAndTheRoomDeleted()
    {
        Lobby lobby = CreateAs("host");
        Program.Run("type CodeInputField " + lobby.LobbyCode);
        Program.Run("click JoinButton");
        // The device player is removed from outside the UI, so only the guest poll can notice it.
        LobbyService.Instance.RemovePlayerAsync(lobby.Id, As("device")).Wait();
        Program.Run("wait 2.1");
        Assert.Equal("Zostałeś wyrzucony z pokoju", TextOf("ErrorText"));

        Program.Run("type CodeInputField " + lobby.LobbyCode);
        Program.Run("click JoinButton");
        // Deleting the room while the guest is inside shows the deleted message and clears
        // guestLobby.
        LobbyService.Instance.DeleteLobbyAsync(lobby.Id).Wait();
        Program.Run("wait 2.1");
        Assert.Equal(("Pokój w którym byłeś został usunięty", null), (TextOf("ErrorText"), RoomCreator.guestLobby));
    }

    [Fact]
    public void StartRunsTheHostOnARelayAndTheGuestJoinsIt()
    {
        Program.Run("click CreateButton");
        lobbies.Add(RoomCreator.hostLobby.Id);
        As("guest");
        Lobbies.Instance.JoinLobbyByCodeAsync(TextOf("Code")).Wait();
        As("device");
        Program.Run("wait 2.1");
        Program.Run("click StartButton");
        Assert.True(NetworkManager.Singleton.IsHost);
        // Starting changes StartGame away from "0" in the lobby data.
        Assert.NotEqual("0", LobbyService.Instance.GetLobbyAsync(RoomCreator.hostLobby.Id).Result.Data["StartGame"].Value);
        Program.Run("wait 0.1");
        Assert.NotNull(Program.Find("Shop"));

        // Cleared so the restarted scene does not keep the earlier host lobby; the device now
        // joins as a guest.
        RoomCreator.hostLobby = null;
        Program.Start();
        Program.Run("click RoomButton");
        Lobby lobby = CreateAs("host");
        Program.Run("type CodeInputField " + lobby.LobbyCode);
        Program.Run("click JoinButton");
        // A one-seat relay allocation is made, and its join code is written to StartGame as the
        // host would. The guest poll then connects as a client, not a host.
        Allocation allocation = RelayService.Instance.CreateAllocationAsync(1).Result;
        LobbyService.Instance.UpdateLobbyAsync(lobby.Id, new UpdateLobbyOptions
        {
            Data = new() { { "StartGame", new DataObject(DataObject.VisibilityOptions.Member, RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId).Result) } }
        }).Wait();
        Program.Run("wait 2.1");
        Assert.Equal((true, false), (NetworkManager.Singleton.IsClient, NetworkManager.Singleton.IsHost));
    }
}
