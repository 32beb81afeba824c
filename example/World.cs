/*
 * Builds the prefabs and the Main scene's root objects in code, sets their serialized fields by
 * reflection, and activates the roots only after every field is set. A sceneLoaded handler does
 * the same for each OnlineMode copy that loads later. The constructor spawns a player object for
 * each connection that starts on Network's server. It also turns Engine's change events into
 * printed lines: visibility changes only for objects made through Ui, and other values for any
 * object. Command turns each input line into field edits, button clicks, joystick moves, waits or
 * a second client's actions on Peer, while Frame and Wait advance time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cinemachine;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// What Unity's scenes and prefabs hold, built and wired as the editor would (each serialized field
/// set), and the commands that stand for a player's input. Each change of a text or of a UI
/// object's visibility is printed as "field: value".
/// </summary>
public class World
{
    /// <summary>
    /// Item prefabs are put on this layer, and the hole's layerItem mask is 1 &lt;&lt; 8 = 256, so
    /// that mask selects this layer alone.
    /// </summary>
    public const int ItemLayer = 8;
    /// <summary>
    /// Every emitted line, in order, including those emitted during construction, when Print is
    /// still null because the object initializer in Program sets it only afterwards.
    /// </summary>
    public readonly List<string> Output = new List<string>();
    public Action<string> Print;
    /// <summary>
    /// Runs after each frame; Program makes it sleep until the wall clock reaches Time.time. It is
    /// null during the constructor's own Frame, so that frame does not wait.
    /// </summary>
    public Action Pace;
    /// <summary>
    /// Network is this process's manager from Main. Peer is created on the first "peer connect",
    /// and its client stands for a second player's machine.
    /// </summary>
    public NetworkManager Network, Peer;
    public HomeOnMn Home;
    /// <summary>
    /// Objects made by Ui; only their shown/hidden changes are printed.
    /// </summary>
    readonly HashSet<GameObject> ui = new HashSet<GameObject>();
    /// <summary>
    /// Handed to ObjectPoolingManager, which looks prefabs up by name, so each name here must
    /// differ.
    /// </summary>
    readonly List<GameObject> prefabs = new List<GameObject>();
    readonly GameObject playerPrefab;

    public World(bool startServer)
    {
        Engine.Reset();
        playerPrefab = Prefab("Player", typeof(NetworkObject), typeof(PlayerNetwork));
        // The hole's collider is a trigger, so an item's OnTriggerEnter runs when a hole reaches
        // it.
        GameObject hole = Prefab("Hole", typeof(NetworkObject), typeof(HoleControllerOn), typeof(Rigidbody), typeof(SphereCollider));
        hole.GetComponent<SphereCollider>().isTrigger = true;
        Set(hole.GetComponent<HoleControllerOn>(), ("layerItem", (LayerMask)(1 << ItemLayer)),
            ("sliderLevel", Child<Slider>(hole, "sliderLevel")), ("txtSize", Child<TextMeshPro>(hole, "txtSize")),
            ("imgSliderStun", Child<Image>(hole, "imgSliderStun", false)), ("tf_Hole", Child<Transform>(hole, "tf_Hole")),
            ("TF_Skin", Child<Transform>(hole, "TF_Skin")), ("animHoleEating", Child<Animator>(hole, "animHoleEating")));
        // Each particle field is named after its child object. A name with no matching field makes
        // Field return null, and Set then throws.
        foreach (string vfx in new[] { "VFX_Flash", "VFX_AddTime", "VFX_LevelUp", "VFX_BoosterMagnet", "VFX_BoosterFreeze", "VFX_StunByBomb", "VFX_EndGame" })
            Set(hole.GetComponent<HoleControllerOn>(), (vfx, Child<ParticleSystem>(hole, vfx)));
        GameObject gameController = Prefab("GameController", typeof(NetworkObject), typeof(GameControllerOn));
        foreach (string item in new[] { "Item_Box", "Item_Car" })
        {
            // Items share ItemLayer so the hole's layerItem mask matches them; the tile prefab
            // below has neither layer nor collider.
            GameObject prefab = Prefab(item, typeof(NetworkObject), typeof(ItemController), typeof(Rigidbody), typeof(SphereCollider));
            prefab.layer = ItemLayer;
            prefabs.Add(prefab);
        }
        prefabs.Add(Prefab("Tile_Ground", typeof(NetworkObject), typeof(ItemGridController)));
        GameObject txtExp = Prefab("TxtExp", typeof(TxtBonusExp), typeof(TextMeshPro));
        // Wires the prefab's own TextMeshPro into txtExp, which TxtBonusExp.Spawn writes the
        // "+exp" text to.
        Set(txtExp.GetComponent<TxtBonusExp>(), ("txtExp", txtExp.GetComponent<TextMeshPro>()));
        prefabs.Add(txtExp);
        prefabs.Add(Prefab("VFX_Bomb", typeof(ParticleSystem)));

        // Subscribed before any scene loads, so every OnlineMode load gets its roots built; other
        // scene names are ignored.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "OnlineMode") BuildOnlineMode(scene); };
        SceneManager.LoadScene("Main");
        var roots = new List<GameObject>();
        Network = Root<NetworkManager>(roots, "NetworkManager");
        Set(Network.gameObject.AddComponent<ServerPortConfig>(), ("_networkManager", Network));
        // RoomManager gets a NetworkObject, so the server's StartConnection spawns it along with
        // the other unspawned objects it finds.
        Set(Root<RoomManager>(roots, "RoomManager", typeof(NetworkObject)), ("holeObject", hole), ("gameCTL", gameController));
        Set(Root<ObjectPoolingManager>(roots, "ObjectPoolingManager"), ("prefabs", prefabs));
        Home = Root<HomeOnMn>(roots, "HomeOnMn");
        // A null parent makes a top-level object.
        GameObject lobby = Ui("canvasLobbyObject", null);
        GameObject roomPanel = Ui("roomPanel", lobby, false);
        Set(Home, ("canvasLobbyObject", lobby), ("roomPanel", roomPanel), ("notify", Ui<TextMeshProUGUI>("notify", lobby)),
            ("playBtn", Ui<Button>("playBtn", lobby)), ("ipAddressInputField", Ui<TMP_InputField>("ipAddressInputField", lobby)),
            ("portInputField", Ui<TMP_InputField>("portInputField", lobby)), ("leaveRoomBtn", Ui<Button>("leaveRoomBtn", lobby, false)),
            ("createRoomBtn", Ui<Button>("createRoomBtn", roomPanel)), ("joinRoomBtn", Ui<Button>("joinRoomBtn", roomPanel)),
            ("roomInputField", Ui<TMP_InputField>("roomInputField", roomPanel)));
        PopupGameplay popup = Root<PopupGameplay>(roots, "popupGameplay");
        // Four booster sliders, ProgressBooster0 to ProgressBooster3, and two ice images, ImgIce0
        // and ImgIce1, all start hidden; the indicator starts shown.
        Set(popup, ("ListProgressBooster", Enumerable.Range(0, 4).Select(i => Child<Slider>(popup.gameObject, "ProgressBooster" + i, false)).ToList()),
            ("listImgIce", Enumerable.Range(0, 2).Select(i => Child<Image>(popup.gameObject, "ImgIce" + i, false)).ToList()),
            ("indicator", Child<Transform>(popup.gameObject, "indicator").gameObject));
        Root<MainCanvas>(roots, "MainCanvas").popupGameplay = popup;
        Root<GameController>(roots, "GameController");
        Set(Root<CameraController>(roots, "CameraController"), ("virtualCam", Root<CinemachineVirtualCamera>(roots, "VirtualCamera")));
        SoundManager sound = Root<SoundManager>(roots, "SoundManager", typeof(AudioSource));
        // One clip at index 0, the index that SoundType.FireWork (0) selects in
        // PlaySoundOneShotButton.
        Set(sound, ("audioSource", sound.GetComponent<AudioSource>()), ("clips", new List<AudioClip> { new AudioClip { name = "FireWork" } }));

        // FishNet's PlayerSpawner: each new connection gets its player object.
        Network.ServerManager.OnRemoteConnectionState += (conn, args) =>
        {
            // Only Started is handled. The player is spawned with conn as owner, so it becomes
            // that connection's FirstObject, which PeerCommand looks up.
            if (args.ConnectionState == RemoteConnectionState.Started)
                Network.ServerManager.Spawn(Object.Instantiate(playerPrefab, Vector3.zero, Quaternion.identity).GetComponent<NetworkObject>(), conn);
        };
        // Roots are activated in creation order, and only now, after every field above is set.
        roots.ForEach(r => r.SetActive(true));
        Engine.Changed += (g, value) =>
        {
            // For example, the notify text changing prints "notify: <text>", while the hole's
            // imgSliderStun turning shown prints nothing because it was made by Child, not Ui.
            if (value is not ("shown" or "hidden") || ui.Contains(g))
                Emit($"{g.name}: {value}");
        };
        Frame();
        // Program passes Application.isBatchMode here.
        if (startServer)
            Network.ServerManager.StartConnection();
    }

    /// <summary>Each copy of OnlineMode: the item and tile parents, the match UI and the joystick.</summary>
    void BuildOnlineMode(Scene scene)
    {
        var roots = new List<GameObject>();
        Root<Transform>(roots, "ListItem").gameObject.tag = "ListItem";
        Root<Transform>(roots, "ListGrid").gameObject.tag = "ListGrid";
        Root<FloatingJoystick>(roots, "FloatingJoystick");
        UIRender render = Root<UIRender>(roots, "UIRender");
        GameObject resultPanel = Ui("resultPanel", render.gameObject, false);
        Set(render, ("yourScore", Ui<Text>("yourScore", render.gameObject)), ("enemyScore", Ui<Text>("enemyScore", render.gameObject)),
            ("resultPanel", resultPanel), ("notifyTxt", Ui<TextMeshProUGUI>("notifyTxt", render.gameObject)),
            ("retryBtn", Ui<Button>("retryBtn", resultPanel)), ("quitBtn", Ui<Button>("quitBtn", render.gameObject)));
        foreach (GameObject root in roots)
        {
            SceneManager.MoveGameObjectToScene(root, scene);
            root.SetActive(true);
        }
    }

    public void Frame()
    {
        Engine.Frame();
        Pace?.Invoke();
    }

    /// <summary>
    /// Runs a rounded number of frames, recomputed after each frame. With a deltaTime of 0.02,
    /// "wait 1" gives 50 frames, and "wait 0.01" gives 0.5, which Math.Round takes to 0 frames.
    /// </summary>
    public void Wait(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++)
            Frame();
    }

    /// <summary>One line of input: type, click, move, wait, show or peer.</summary>
    public void Command(string line)
    {
        // At most three parts, so the last keeps its spaces: "peer connect localhost 7770" gives
        // ["peer", "connect", "localhost 7770"].
        string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string arg = w.Length > 1 ? w[1] : "", rest = w.Length > 2 ? w[2] : "";
        // Invariant culture, so "0.5" parses the same everywhere; a non-number throws
        // FormatException out of Command.
        float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        // An empty line gives null here, and no case matches.
        switch (w.FirstOrDefault())
        {
            case "type":
                // "type ip X" sets ipAddressInputField; "type port X" and "type room X" set
                // portInputField and roomInputField. An unknown name gives a null field, and
                // setting its text throws.
                Get<TMP_InputField>(Home, arg == "ip" ? "ipAddressInputField" : arg + "InputField").text = rest;
                break;
            case "click":
                object owner = arg is "retry" or "quit" ? Object.FindFirstObjectByType<UIRender>() : Home;
                // Maps play→playBtn, retry and quit→UIRender's retryBtn and quitBtn,
                // leave→leaveRoomBtn, create and join→createRoomBtn and joinRoomBtn. With no
                // UIRender loaded, owner is null and Get returns null.
                Button button = Get<Button>(owner, arg is "play" or "retry" or "quit" ? arg + "Btn" : arg == "leave" ? "leaveRoomBtn" : arg + "RoomBtn");
                // Missing, hidden or inactive-parent buttons are skipped silently, as a player
                // could not click them.
                if (button && button.gameObject.activeInHierarchy)
                    button.onClick.Invoke();
                break;
            case "move":
                // The joystick exists only once an OnlineMode copy is built; before that, "move"
                // does nothing. "move 1 0" sets Direction to (1, 0).
                FloatingJoystick joystick = Object.FindFirstObjectByType<FloatingJoystick>();
                if (joystick)
                    joystick.Direction = new Vector2(Number(arg), Number(rest));
                break;
            case "wait":
                Wait(Number(arg));
                break;
            case "show":
                foreach (HoleControllerOn hole in Engine.Find<HoleControllerOn>())
                    Emit($"hole: owner {hole.Owner.ClientId}{(hole.IsOwner ? " (you)" : "")}, position {hole.transform.position}, scale {hole.m_scale}, {Get<TextMeshPro>(hole, "txtSize").text}");
                Emit($"items: {Engine.Find<ItemController>().Count()} active, tiles: {Engine.Find<ItemGridController>().Count()} active");
                break;
            case "peer":
                PeerCommand(arg, rest);
                break;
        }
    }

    /// <summary>The second player's machine: its own client connection and player object.</summary>
    void PeerCommand(string what, string rest)
    {
        if (what == "connect")
        {
            // Created once and reused by later connects.
            Peer ??= new GameObject("Peer").AddComponent<NetworkManager>();
            string[] address = rest.Split(' ');
            // "localhost 7770" gives address and port; a missing port makes address[1] throw.
            Peer.TransportManager.Transport.SetClientAddress(address[0]);
            Peer.TransportManager.Transport.SetPort(ushort.Parse(address[1]));
            // The stub connects on a later frame, so a create or join issued before that finds no
            // player and is skipped.
            Peer.ClientManager.StartConnection();
            return;
        }
        if (what == "quit")
        {
            Peer?.ClientManager.StopConnection();
            return;
        }
        // The player object that the constructor's handler spawned for Peer's connection. It is
        // null while Peer is missing or not yet connected, and then the room commands do nothing.
        PlayerNetwork player = Peer?.ClientManager.Connection.FirstObject?.GetComponent<PlayerNetwork>();
        if (what == "create")
            player?.SetRoomIdServerRpc(rest);
        else if (what == "join")
            player?.JoinRoomServerRpc(rest);
        else if (what == "leave")
            player?.LeaveRoomServerRpc();
    }

    void Emit(string line)
    {
        Output.Add(line);
        Print?.Invoke(line);
    }

    /// <summary>A prefab: an asset, outside every scene, so none of its callbacks run.</summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        // The component types are known only at run time, so AddComponent<T> is called through
        // reflection for each type.
        var prefab = new GameObject(name);
        foreach (Type type in components)
            typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(prefab, null);
        return prefab;
    }

    /// <summary>A scene object, left inactive until the scene is wired.</summary>
    static T Root<T>(List<GameObject> roots, string name, params Type[] others) where T : Component
    {
        // Starts inactive and is listed in roots, so the caller activates it only after wiring it.
        GameObject g = Prefab(name, others);
        g.SetActive(false);
        roots.Add(g);
        // Every GameObject already has a Transform, so that type is fetched rather than added.
        return typeof(T) == typeof(Transform) ? g.GetComponent<T>() : g.AddComponent<T>();
    }

    static T Child<T>(GameObject parent, string name, bool active = true) where T : Component
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent.transform);
        g.SetActive(active);
        return typeof(T) == typeof(Transform) ? g.GetComponent<T>() : g.AddComponent<T>();
    }

    GameObject Ui(string name, GameObject parent, bool active = true)
    {
        // With a parent, the object is a child holding only its Transform; without one, it is a
        // top-level object.
        GameObject g = parent ? Child<Transform>(parent, name, active).gameObject : new GameObject(name);
        ui.Add(g);
        return g;
    }

    T Ui<T>(string name, GameObject parent, bool active = true) where T : Component => Ui(name, parent, active).AddComponent<T>();

    /// <summary>Sets serialized fields by name, private ones too, as Unity's serializer does.</summary>
    public static void Set(object target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
            Field(target, field).SetValue(target, value);
    }

    /// <summary>
    /// A missing field or a null target gives null.
    /// </summary>
    public static T Get<T>(object target, string field) => (T)Field(target, field)?.GetValue(target);

    static FieldInfo Field(object target, string name)
    {
        // DeclaredOnly together with the walk up BaseType finds private fields declared on base
        // classes, which a single GetField call on the derived type would miss.
        for (Type t = target?.GetType(); t != null; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                return f;
        return null;
    }
}
