/*
 * Runs the room screen: it signs in anonymously with Unity Services, then lets the player host or
 * join a two-player lobby. The lobby key "StartGame" holds "0" until the host calls `StartGame`,
 * which creates a Relay allocation, starts the Netcode host and writes the join code there. While
 * a lobby is held, `Update` polls it: the host sends heartbeats, shows the guest and loads the
 * "Game" scene, and the guest joins the Relay as a client once the code appears, or leaves when
 * kicked or when the room is gone. The static lobby fields mark which role is active, and the quit
 * button's listener is swapped to match.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies.Models;
using Unity.Services.Lobbies;
using UnityEngine;
using UnityEngine.UI;
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using Unity.Netcode.Transports.UTP;
using Unity.Netcode;
using UnityEngine.SceneManagement;

public class RoomCreator : MonoBehaviour
{

    // Serilized references
    [SerializeField] private TextMeshProUGUI code;
    [SerializeField] private TextMeshProUGUI codeInput;
    [SerializeField] private TMP_InputField codeInputField;
    [SerializeField] private TextMeshProUGUI errorText;
    [SerializeField] private TextMeshProUGUI hostText;
    [SerializeField] private TextMeshProUGUI guestText;
    [SerializeField] private Button quitButton;
    [SerializeField] private RectTransform startButton;
    [SerializeField] private RectTransform kickButton;
    [SerializeField] private TextMeshProUGUI quit; 

    // Static lobbies to know wheather user is in lobby
    public static Lobby hostLobby;
    public static Lobby guestLobby;

    // Timers used to fuse lobby on its life
    private float LobbyTimer;

    // Animations
    private bool creatingRoom;
    private bool destroyingRoom;

    // Cooldowns
    private float cooldown;
    private float guestNameCooldown; // Used to time lobby updates
    private float lobbyPollCooldown; // Used to time lobby checking

    // Animated background
    private RectTransform Background;

    // Authenticate & Lobby update
    private async void Start()
    {
        this.Background=GameObject.FindGameObjectWithTag("Background").GetComponent<RectTransform>();
        // A separate profile in the editor and on a device keeps two instances on one machine from
        // signing in as the same anonymous player.
        await UnityServices.InitializeAsync(new InitializationOptions().SetProfile(Application.isEditor?"editor":"device"));

        if (!AuthenticationService.Instance.IsSignedIn)
        {
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }

    }

    // Room creation & updates
    private async void Update()
    {
        // Animated background
        if(this.creatingRoom == true)
        {
            if(this.cooldown <= 0)
            {
                // Slides the background up 60 units per step until offsetMin.y reaches 0.
                this.Background.offsetMin = new Vector2(this.Background.offsetMin.x, this.Background.offsetMin.y + 60f);
                this.Background.offsetMax = new Vector2(this.Background.offsetMax.x, this.Background.offsetMax.y + 60f);
                this.cooldown = 0.001f;
                if(this.Background.offsetMin.y >= 0f)
                {
                    this.creatingRoom = false;
                }
            } else {
                this.cooldown -= Time.deltaTime;
            
            
            }
        }
        // Only offsetMin is clamped here, to 0 going up and to -960 going down.
        if(this.Background.offsetMin.y >= 0f)
        {
            this.Background.offsetMin = new Vector2(this.Background.offsetMin.x, 0f);
        }
        
        if(this.destroyingRoom == true)
        {
            if(this.cooldown <= 0)
            {
                this.Background.offsetMin = new Vector2(this.Background.offsetMin.x, this.Background.offsetMin.y - 60f);
                this.Background.offsetMax = new Vector2(this.Background.offsetMax.x, this.Background.offsetMax.y - 60f);
                this.cooldown = 0.001f;
                if(this.Background.offsetMin.y <= -960f)
                {
                    this.destroyingRoom = false;
                }
            } else {
                this.cooldown -= Time.deltaTime;
            }
        }
        if(this.Background.offsetMin.y <= -960f)
        {
            this.Background.offsetMin = new Vector2(this.Background.offsetMin.x, -960f);
        }

        // Lobby updates
        if (hostLobby != null) // If player is the host
        {
            try
            {

                // Update information about host lobby, unless DestroyRoom cleared it while this waited
                Lobby lobby = await LobbyService.Instance.GetLobbyAsync(hostLobby.Id);
                // The await can outlast a `DestroyRoom` call, so the fresh result is dropped if
                // the lobby was cleared in the meantime.
                if(hostLobby == null) return;
                hostLobby = lobby;

                // Launch game 
                if(hostLobby.Data["StartGame"].Value != "0" && NetworkManager.Singleton.ConnectedClients.Count == 1)
                {
                     NetworkManager.Singleton.SceneManager.LoadScene("Game", LoadSceneMode.Single);
                } 
            }
            catch {}
            if(hostLobby == null) return;

            // Update the hearthbeat state of the lobby
            LobbyTimer -= Time.deltaTime;
            if(LobbyTimer < 0f)
            {
                float heartbeatTimerMax = 15;
                LobbyTimer = heartbeatTimerMax;
                await LobbyService.Instance.SendHeartbeatPingAsync(hostLobby.Id);
            }
            
            // Fill name of guest player if already there
            if(this.guestNameCooldown <= 0)
            {
                // The guest name and the start and kick buttons are refreshed at most every 2
                // seconds.
                this.guestNameCooldown = 2f;
                if(hostLobby.Players.Count == 2)
                {
                    foreach(Unity.Services.Lobbies.Models.Player player in hostLobby.Players)
                    {
                        if(player.Id != AuthenticationService.Instance.PlayerId)
                        {
                            // The guest is recognised as the player whose id differs from the
                            // host's own. `KickPlayer` later reads the id back from this text.
                            this.guestText.text = "Gracz " + player.Id;
                        }
                    }
                    // With two players both buttons appear at half width, and otherwise they are
                    // hidden by a zero scale.
                    this.startButton.localScale = new Vector3(0.5f, 1f, 1f);
                    this.kickButton.localScale = new Vector3(0.5f, 1f, 1f);
                } else {
                    this.guestText.text = "";
                    this.startButton.localScale = new Vector3(0f, 0f, 0f);
                    this.kickButton.localScale = new Vector3(0f, 0f, 0f);
                }
            } else {
                this.guestNameCooldown -= Time.deltaTime;
            
            
            }
            
        }

        // Join game
        if (guestLobby != null) // If the player is a guest
        {
            if(this.lobbyPollCooldown <= 0)
            {
                this.lobbyPollCooldown = 2f;
                try
                {
                    // Update inforamation about lobby
                    guestLobby = await LobbyService.Instance.GetLobbyAsync(guestLobby.Id);

                    // Join game if started
                    if(guestLobby.Data["StartGame"].Value != "0" && !NetworkManager.Singleton.IsClient)
                    {
                        try{
                            JoinAllocation join = await RelayService.Instance.JoinAllocationAsync(guestLobby.Data["StartGame"].Value);

                            // "dtls" selects the encrypted Relay connection type and must match
                            // what the host uses in `CreateRelay`.
                            RelayServerData relayServerdata = new RelayServerData(join, "dtls");

                            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerdata);
                            NetworkManager.Singleton.StartClient();
                        } catch(System.Exception e) { Debug.Log(e); }
                    }

                    // Kick check
                    if(!guestLobby.Players.Exists(player => player.Id == AuthenticationService.Instance.PlayerId))
                    {

                        // Erase guest data
                        this.lobbyPollCooldown = 0f;
                        this.errorText.text = "Zostałeś wyrzucony z pokoju";
                        guestLobby = null;
                        this.quit.text = "";
                        this.code.text = "";
                        this.hostText.text = "";
                        this.guestText.text = "";
                        // Start animation of the menu
                        destroyingRoom = true;
                        // This removes the listener that `JoinRoom` added, so the quit button does
                        // nothing until the next room.
                        this.quitButton.onClick.RemoveListener(LeaveRoom);
                    }
                } catch(LobbyServiceException e) when (!e.Message.Contains("not found")) {
                    // Another error, such as a rate limit, keeps the guest in the room until the next poll
                    Debug.Log(e);
                } catch { // If the lobby does not exists

                    // Erase guest data
                    this.lobbyPollCooldown = 0f;
                    this.errorText.text = "Pokój w którym byłeś został usunięty";
                    guestLobby = null;
                    this.quit.text = "";
                    this.code.text = "";
                    this.hostText.text = "";
                    this.guestText.text = "";
                    // Restart animation of the menu
                    this.destroyingRoom = true;
                    this.quitButton.onClick.RemoveListener(LeaveRoom);
                }
            } else {
                this.lobbyPollCooldown -= Time.deltaTime;
            }
        }

    }

    // Create relay function
    public async Task<string> CreateRelay()
    {
        try
        {
            // Asks for one connection besides the host, matching the lobby's limit of two players.
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(1);
            // The join code is fetched before the host starts, so a failure here leaves Netcode
            // stopped.
            string joincode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
            RelayServerData relayServerdata = new RelayServerData(allocation, "dtls");

            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerdata);
            NetworkManager.Singleton.StartHost();
 
            // Null on failure; StartGame then leaves the lobby data as it is.
            return joincode;
        }
        catch{
            Debug.Log("błąd");
            return null;
        }
    }

    // Create Room
    public async void CreateRoom()
    {
        try
        {

            // "StartGame" begins as "0", meaning not started, and only lobby members can read it.
            CreateLobbyOptions options = new CreateLobbyOptions
            {
                Data = new Dictionary<string, DataObject>
                {
                    {"StartGame", new DataObject(DataObject.VisibilityOptions.Member, "0")}
                }
            };

            // The lobby name is built from the player id, and the capacity of 2 means one host and
            // one guest.
            Lobby lobby = await LobbyService.Instance.CreateLobbyAsync(AuthenticationService.Instance.PlayerId + " Room", 2, options);
            hostLobby = lobby;
            Debug.Log(lobby.Name + " - " + lobby.MaxPlayers);

            // Update GUI
            this.quit.text = "Usuń pokój";
            this.code.text = hostLobby.LobbyCode;
            this.codeInputField.text = "";
            this.errorText.text = "";
            this.hostText.text = "Gracz " + AuthenticationService.Instance.PlayerId + "(ty)" ;
            // `DestroyRoom` removes this listener after a successful delete.
            this.quitButton.onClick.AddListener(DestroyRoom);

            // Let know to Update method that animation needs to take place
            this.creatingRoom = true;
        }
        catch (LobbyServiceException e)
        {
            Debug.Log(e);
        }
    }

    // Delete lobby
    public async void DestroyRoom()
    {
        try {

            // Delete host lobby
            await LobbyService.Instance.DeleteLobbyAsync(hostLobby.Id);
            hostLobby = null;

            // Let know Update method that animation needs to take place
            this.destroyingRoom = true;

            //Update GUI
            this.quit.text = "";
            this.code.text = "";
            this.startButton.localScale = new Vector3(0f, 0f, 0f);
            this.kickButton.localScale = new Vector3(0f, 0f, 0f);
            this.hostText.text = "";
            this.guestText.text = "";
            this.quitButton.onClick.RemoveListener(DestroyRoom);

        }catch (LobbyServiceException e)
        {
            Debug.Log(e);
        }
    }

    // Join lobby
    public async void JoinRoom()
    {
        // Erase status from previous trial
        this.errorText.text = "";
        try{
            // Take code and clean it
            string code = this.codeInput.text.Trim().Replace("\u200B", "");

            // If code lenght is valid
            if(code.Length == 6)
            {

                // Join lobby
                guestLobby = await Lobbies.Instance.JoinLobbyByCodeAsync(code);

                // Update GUI
                this.quit.text = "Opuść pokój";
                this.code.text = guestLobby.LobbyCode;
                // Joining uses the same upward slide as creating a room.
                this.creatingRoom = true;
                this.quitButton.onClick.AddListener(LeaveRoom);
                this.codeInputField.text = "";
                this.errorText.text = "";

                // Writte player names if exists
                foreach(Unity.Services.Lobbies.Models.Player player in guestLobby.Players)
                {
                    if(player.Id != AuthenticationService.Instance.PlayerId)
                    {
                        this.hostText.text = "Gracz " + player.Id;
                    } else {
                        this.guestText.text = "Gracz " + player.Id + "(ty)";
                    }
                }
            }
        } catch(LobbyServiceException e) {
            Debug.Log(e);

            // Find out reason why code cannot be used and write it in the GUI
            if(e.Message.Contains("not found"))
            {
                this.errorText.text = "Pokój do którego prubujesz dołączyć nie istnieje";
            } else if(e.Message.Contains("full"))
            {
                this.errorText.text = "Pokój do którego próbujesz dołączyć jest pełny";
            } else {
                this.errorText.text = "Doszło do nieznandego błędu podaczas dołączania do pokoju";
            }
        }
    }

    // Leave game
    public async void LeaveRoom()
    {
        try {
            
            // Remove guest from lobby
            await LobbyService.Instance.RemovePlayerAsync(guestLobby.Id, AuthenticationService.Instance.PlayerId);
            guestLobby = null;

            // Update GUI and reset fields
            this.quit.text = "";
            this.code.text = "";
            this.hostText.text = "";
            this.guestText.text = "";
            destroyingRoom = true;
            this.quitButton.onClick.RemoveListener(LeaveRoom);

        }catch (LobbyServiceException e)
        {
            Debug.Log(e);
        }
    }

    // Kick guest from lobby
    public async void KickPlayer()
    {
        try {

            // Extract playerId from GUI text field and remove guest from lobby
            string playerId = this.guestText.text.Trim().Replace("\u200B", "").Substring(6);
            Debug.Log(playerId);
            // The guest notices the kick through the poll in `Update`, which no longer finds their
            // id.
            await LobbyService.Instance.RemovePlayerAsync(hostLobby.Id, playerId);

        } catch (LobbyServiceException e) {
            Debug.Log(e);
        }
    }

    // Play game
    public async void StartGame()
    {
        try{

            // Create relay and update lobby with join code
            string joinCode = await CreateRelay();
            // Without a join code the lobby keeps "0", and the guest does not try to join.
            if(joinCode == null) return;

            // Writing the join code into "StartGame" is the signal both `Update` branches wait
            // for.
            hostLobby = await Lobbies.Instance.UpdateLobbyAsync(hostLobby.Id, new UpdateLobbyOptions{
                Data = new Dictionary<string, DataObject>{
                    {"StartGame", new DataObject(DataObject.VisibilityOptions.Member, joinCode)}
                }
            });

        } catch {
            Debug.Log("błąd");
        }
    }

    // Capitalise input text
    public void OnInputValueChange(string input)
    {
        // Writes the upper-case form to the text component rather than back to the input field.
        this.codeInput.text = input.ToUpper();
    }
}
