/*
 * Client lobby screen. The Play button connects to the server at the IP and port typed by the
 * user. Connection-state events then swap the connect fields for the room panel. The create, join
 * and leave buttons call server RPCs on the PlayerNetwork component of the local connection's
 * first object. The public methods update the notice text and the panels once a room result or a
 * scene switch is reported.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FishNet;
using FishNet.Managing;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine.SceneManagement;

public class HomeOnMn : MonoBehaviour
{
    [SerializeField] private Button playBtn;
    [SerializeField] private TextMeshProUGUI notify;
    [SerializeField] private GameObject roomPanel;
    [SerializeField] private TMP_InputField ipAddressInputField;
    [SerializeField] private TMP_InputField portInputField;
    [SerializeField] private string ipAddress = "203.0.113.10";
    [SerializeField] private ushort port = 9999;
    [SerializeField] private Button createRoomBtn;
    [SerializeField] private Button leaveRoomBtn;
    [SerializeField] private Button joinRoomBtn;
    [SerializeField] private TMP_InputField roomInputField;
    [SerializeField] private GameObject gameScene;
    [SerializeField] private GameObject canvasLobbyObject;
    private void Awake()
    {
        playBtn.onClick.AddListener(OnPlayButtonClicked);
        createRoomBtn.onClick.AddListener(OnCreateRoomClicked);
        joinRoomBtn.onClick.AddListener(OnJoinRoomClicked);
        leaveRoomBtn.onClick.AddListener(LeaveRoomOnClick);
        // Starts with an empty notice.
        SetNotifyText(""); // Initial state
    }

    void Start()
    {
        // Subscribed here and removed in OnDestroy; the null check there covers the client manager
        // already being gone at teardown.
        InstanceFinder.ClientManager.OnClientConnectionState += OnClientConnectionState;
    }

    private void OnDestroy()
    {
        if (InstanceFinder.ClientManager != null)
        {
            InstanceFinder.ClientManager.OnClientConnectionState -= OnClientConnectionState;
        }
    }
    
    private void OnPlayButtonClicked()
    {
        // Both fields are trimmed, so input made only of whitespace counts as empty.
        string ip = ipAddressInputField.text.Trim();
        string port = portInputField.text.Trim();

        if (string.IsNullOrEmpty(ip) || string.IsNullOrEmpty(port))
        {
            SetNotifyText("Please enter a valid IP address and port!");
            return;
        }

        // TryParse rejects text that is not a number or is out of range; "7777" passes and "70000"
        // fails, since ushort stops at 65535.
        if (!ushort.TryParse(port, out ushort portNumber))
        {
            SetNotifyText("Invalid port!");
            return;
        }

        // Address and port must be set on the transport before StartConnection, which reads them.
        Transport transport = InstanceFinder.NetworkManager.TransportManager.Transport;
        transport.SetClientAddress(ip);
        transport.SetPort(portNumber);

        InstanceFinder.ClientManager.StartConnection();
        SetNotifyText("Connecting...");
    }

    private void OnClientConnectionState(ClientConnectionStateArgs args)
    {
        // Only the Started and Stopped states change the UI; the intermediate states leave it as
        // it is.
        if (args.ConnectionState == LocalConnectionState.Started)
        {
            SetNotifyText("Connected to Server!");
            playBtn.gameObject.SetActive(false);
            ipAddressInputField.gameObject.SetActive(false);
            portInputField.gameObject.SetActive(false);
            roomPanel.SetActive(true);
        }
        else if (args.ConnectionState == LocalConnectionState.Stopped)
        {
            SetNotifyText("Disconnected from Server!");
            playBtn.gameObject.SetActive(true);
            ipAddressInputField.gameObject.SetActive(true);
            portInputField.gameObject.SetActive(true);
            roomPanel.SetActive(false);
        }
    }

    private void OnCreateRoomClicked()
    {
        string roomId = roomInputField.text.Trim();
        if (!ValidateRoomName(roomId)) return;

        if (InstanceFinder.ClientManager.Connection.IsActive)
        {
            // The PlayerNetwork is looked up on the first object owned by the local connection;
            // when that component is missing, nothing is sent and no notice is shown.
            var playerNetwork = InstanceFinder.ClientManager.Connection.FirstObject.GetComponent<PlayerNetwork>();
            if (playerNetwork != null)
            {
                playerNetwork.SetRoomIdServerRpc(roomId);
                SetNotifyText($"Creating room '{roomId}'...");
            }
        }
        else
        {
            SetNotifyText("Not connected to server!");
        }
    }

    private void OnJoinRoomClicked()
    {
        string roomId = roomInputField.text.Trim();
        if (!ValidateRoomName(roomId)) return;

        if (InstanceFinder.ClientManager.Connection.IsActive)
        {
            var playerNetwork = InstanceFinder.ClientManager.Connection.FirstObject.GetComponent<PlayerNetwork>();
            if (playerNetwork != null)
            {
                playerNetwork.JoinRoomServerRpc(roomId);
                SetNotifyText($"Joining room '{roomId}'...");
            }
        }
        else
        {
            SetNotifyText("Not connected to server!");
        }
    }

    private void LeaveRoomOnClick()
    {
        if (InstanceFinder.ClientManager.Connection.IsActive)
        {
            var playerNetwork = InstanceFinder.ClientManager.Connection.FirstObject.GetComponent<PlayerNetwork>();
            // Leaving is sent only when the local player holds a non-empty roomId.
            if (playerNetwork != null && !string.IsNullOrEmpty(playerNetwork.roomId))
            {
                playerNetwork.LeaveRoomServerRpc();
                SetNotifyText("Left Room!");
                // The room panel comes back and the leave button is hidden straight away, without
                // waiting for a reply from the server.
                roomPanel.SetActive(true);
                leaveRoomBtn.gameObject.SetActive(false);
            }
            else
            {
                SetNotifyText("No room assigned!");
            }
        }
    }

    /// <summary>
    /// Names are checked after trimming: an empty name fails, a 15-character name passes and a
    /// 16-character name fails.
    /// </summary>
    private bool ValidateRoomName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            SetNotifyText("Room name cannot be empty!");
            return false;
        }
        if (name.Length > 15)
        {
            SetNotifyText("Room name must be 15 characters or fewer!");
            return false;
        }
        return true;
    }

    private void SetNotifyText(string text)
    {
        if (notify != null)
        {
            notify.text = text;
        }
    }

    public void CreateRoomComplete()
    {
        SetNotifyText("Room created successfully! Waiting for other players...");
        roomPanel.SetActive(false);
        // The leave button shows only once the room exists, and the create and join panel is
        // hidden meanwhile.
        leaveRoomBtn.gameObject.SetActive(true);
    }

    public void RoomExist()
    {
        SetNotifyText("Room already exists!");
    }

    public void RoomNotExist()
    {
        SetNotifyText("Room not exists!");
    }

    public void LoadGameScene()
    {
        // Only the lobby canvas is hidden; LoadLobbyScene shows it again and restores the room
        // panel.
        canvasLobbyObject.SetActive(false);
    }

    public void LoadLobbyScene()
    {
        canvasLobbyObject.SetActive(true);
        leaveRoomBtn.gameObject.SetActive(false);
        roomPanel.SetActive(true);
    }
}
