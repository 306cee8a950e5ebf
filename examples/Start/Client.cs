// One player's game as the host program runs it: the character, the plug-in on its GameObject,
// frames, keys and the game's own events. Side loads a Client into its own load context, so a host
// and guests run side by side in one process and meet in the Photon stand-in's room.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using CampfireCards;
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Net;
using CampfireCards.Ui;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Client
{
    public static Character Me;
    public static Plugin Plugin;

    /// <summary>Joins the room as name, spawns the character and adds the plug-in, whose Awake reads configDir.</summary>
    public static void Boot(string name, string configDir)
    {
        BepInEx.Paths.ConfigPath = configDir;
        var owner = PhotonNetwork.JoinRoom(name);
        new GameObject("GUIManager").AddComponent<GUIManager>();
        new GameObject("RunManager").AddComponent<RunManager>();
        var camera = new GameObject("MainCamera");
        Camera.main = camera.AddComponent<Camera>();
        camera.AddComponent<MainCamera>();
        // The game's controls, with a pad plugged in: jump, interact and the emote wheel take their buttons.
        var gameplay = new InputActionMap("Player");
        foreach (var (action, button) in new[] { ("Jump", "buttonSouth"), ("Interact", "buttonWest"), ("Emote", "dpad/up") })
            gameplay.actions.Add(new InputAction(action, InputActionType.Button, "<Gamepad>/" + button));
        InputSystem.actions = new InputActionAsset();
        InputSystem.actions.actionMaps.Add(gameplay);
        Gamepad.all.Add(new Gamepad());
        // The game's UI cancel: Escape or the pad's east button.
        UIInputHandler.action_cancel = new InputAction("Cancel", InputActionType.Button, "<Keyboard>/escape");
        UIInputHandler.action_cancel.bindings.Add(new InputBinding { path = "<Gamepad>/buttonEast" });
        UIInputHandler.action_cancel.Enable();
        // The game's item database, with the items the cards hand out.
        foreach (var item in CampfireCards.Generated.CardTable.SpawnItems) ItemDatabase.Add(item);
        Me = Character.Spawn(name, owner);
        Plugin = new GameObject("CampfireCards").AddComponent<Plugin>();
    }

    public static void Leave() => PhotonNetwork.LeaveRoom();

    /// <summary>Plays n frames; a room member first seen here gets its character, as the game spawns remote players.</summary>
    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            foreach (var p in PhotonNetwork.PlayerList)
                if (!PlayerHandler.TryGetCharacter(p.ActorNumber, out _)) Character.Spawn(p.NickName, p);
            Engine.Frame();
        }
    }

    /// <summary>Presses the key for a frame and lets it go.</summary>
    public static void Press(string key) => Hold(key, 1);

    /// <summary>Holds the key down for n frames, then lets it go.</summary>
    public static void Hold(string key, int frames) => Tap(Keyboard.current[Enum.Parse<Key>(key)], frames);

    static void Tap(InputControl control, int frames)
    {
        control.Press();
        Frames(frames);
        control.Release();
        Frames(1);
    }

    /// <summary>Clicks the card at index in the open picker, then lets its animation play out.</summary>
    public static void Pick(int index)
    {
        var buttons = (System.Collections.Generic.List<UnityEngine.UI.Button>)typeof(CardPicker).GetField("_buttons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CardPicker.Instance);
        buttons[index].Press();
        Frames(120);
    }

    /// <summary>Presses a pad button (a path such as "dpad/down") for a frame and lets it go.</summary>
    public static void Pad(string button) => Tap(Gamepad.current.Button(button), 1);

    /// <summary>Runs a method of a game object that the game calls itself (an RPC or a callback), by name.</summary>
    public static object Rpc(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

    /// <summary>Presses the game's pause button for a frame.</summary>
    public static void Pause()
    {
        Me.input.pauseWasPressed = true;
        Frames(1);
        Me.input.pauseWasPressed = false;
    }

    /// <summary>Clicks the topmost (last made) shown button whose object has this name or whose label reads it, as a pointer click does.</summary>
    public static void Click(string nameOrLabel)
    {
        System.Linq.Enumerable.Last(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.isActiveAndEnabled
            && (b.gameObject.name == nameOrLabel || System.Linq.Enumerable.Any(b.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == nameOrLabel))).Press();
        Frames(2);
    }

    /// <summary>Every text on screen, one a line.</summary>
    public static string Screen => string.Join("\n", System.Linq.Enumerable.Select(UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>(), t => t.text));

    /// <summary>Types text into the shown input field.</summary>
    public static void Type(string text) =>
        System.Linq.Enumerable.First(UnityEngine.Object.FindObjectsOfType<TMPro.TMP_InputField>(), f => f.isActiveAndEnabled).text = text;

    /// <summary>The character's status of this type (Injury, Hunger, Poison, ...).</summary>
    public static float Status(string type) => Me.refs.afflictions.GetCurrentStatus(Enum.Parse<CharacterAfflictions.STATUSTYPE>(type));

    /// <summary>Sets the character's status of this type, as the game does.</summary>
    public static void SetStatus(string type, float amount) => Me.refs.afflictions.SetStatus(Enum.Parse<CharacterAfflictions.STATUSTYPE>(type), amount);

    public static float ExtraStamina => Me.data.extraStamina;

    /// <summary>Lands the character from a fall at this speed, as the game checks a landing.</summary>
    public static void Fall(float speed)
    {
        Me.refs.movement.fallSpeed = speed;
        Me.refs.movement.CheckFallDamage();
        Frames(1);
    }

    /// <summary>Eats a food item that restores this much Hunger, raw or cooked, as the game consumes a held item.</summary>
    public static Item Eat(string name, float hunger, bool cooked)
    {
        var food = new GameObject(name);
        var item = food.AddComponent<Item>();
        food.AddComponent<Action_RestoreHunger>().restorationAmount = hunger;
        item.cooking.timesCookedLocal = cooked ? 1 : 0;
        item.itemState = ItemState.Held;
        item.holderCharacter = Me;
        item.StartCoroutine(item.ConsumeDelayed(false));
        Frames(3);
        return item;
    }

    /// <summary>The character of another player in the room, as this game sees it.</summary>
    public static Character Other(int actor) => PlayerHandler.TryGetCharacter(actor, out var c) ? c : null;

    /// <summary>Passes out, then is fed a food item by the player with this actor number, who wakes them, as the game does.</summary>
    public static void FedBy(int actor)
    {
        Rpc(Me, "RPCA_PassOut");
        var food = new GameObject("Apple");
        var item = food.AddComponent<Item>();
        food.AddComponent<Action_RestoreHunger>();
        item.photonView = food.AddComponent<PhotonView>();
        item.photonView.ViewID = 900000 + actor;
        item.holderCharacter = Other(actor);
        Me.GetFedItemRPC(item.photonView.ViewID);
        Rpc(Me, "RPCA_UnPassOut");
        Frames(2);
    }

    /// <summary>Drops the named item on the ground this far in front of the character.</summary>
    public static Item Drop(string name, float distance) =>
        PhotonNetwork.InstantiateItemRoom(name, Me.Center + new Vector3(0f, 0f, distance), Quaternion.identity).GetComponent<Item>();

    /// <summary>The names of the items lying in the world.</summary>
    public static string Items => string.Join(", ", System.Linq.Enumerable.Select(UnityEngine.Object.FindObjectsOfType<Item>(), i => i.name));

    public static bool PickerOpen => CardPicker.Instance != null && CardPicker.Instance.isOpen;

    /// <summary>The names of the cards the local player owns.</summary>
    public static string Owned => OwnedBy(NetSend.LocalActor);

    /// <summary>The names of the cards this client knows actor to own.</summary>
    public static string OwnedBy(int actor) => string.Join(", ", System.Linq.Enumerable.Select(Effects.CardsOf(actor), id => CardSettings.Current.Card(id).Name));

    /// <summary>Opens a Steam lobby as the game does when this player hosts.</summary>
    public static void HostLobby(ulong lobbyId) =>
        typeof(SteamLobbyHandler).GetMethod("OnLobbyCreated", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(new SteamLobbyHandler(), new object[] { new Steamworks.LobbyCreated_t { m_ulSteamIDLobby = lobbyId } });

    /// <summary>Loads the island and starts the run there, as the game does from the airport.</summary>
    public static void StartRun()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Level_0");
        UnityEngine.Object.FindObjectOfType<RunManager>().StartRun();
    }

    /// <summary>Lights a campfire next to the character, as the game's RPC does.</summary>
    public static Campfire LightCampfire(int segment)
    {
        var fire = new GameObject("Campfire").AddComponent<Campfire>();
        fire.advanceToSegment = segment;
        fire.transform.position = Me.Center + new Vector3(2f, 0f, 0f);
        MapHandler.CurrentCampfire = fire;
        typeof(Campfire).GetMethod("Light_Rpc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(fire, new object[] { true, 0f });
        return fire;
    }
}

/// <summary>A Client in its own load context, called by method name or through a static lambda run inside it.</summary>
public sealed class Side : IDisposable
{
    readonly AssemblyLoadContext _context;
    readonly Type _client;

    public Side(string name, string configDir)
    {
        var dir = Path.GetDirectoryName(typeof(Side).Assembly.Location);
        _context = new SideContext(dir, name);
        _client = _context.LoadFromAssemblyPath(typeof(Side).Assembly.Location).GetType("Client");
        Call("Boot", name, configDir);
    }

    public object Call(string method, params object[] args) => _client.GetMethod(method).Invoke(null, args);
    public object Get(string member) => _client.GetProperty(member)?.GetValue(null) ?? _client.GetField(member).GetValue(null);

    /// <summary>Runs a static lambda's body inside this side, so it sees this side's plug-in and character.</summary>
    public T Run<T>(Func<T> body) => (T)Invoke(body);

    public void Run(Action body) => Invoke(body);

    object Invoke(Delegate body)
    {
        var type = _context.LoadFromAssemblyPath(body.Method.DeclaringType.Assembly.Location).GetType(body.Method.DeclaringType.FullName);
        var method = type.GetMethod(body.Method.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        try { return method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type, true), null); }
        catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
    }

    /// <summary>Plays n frames on every side in turn, one frame each at a time.</summary>
    public static void Frames(int n, params Side[] sides)
    {
        for (int i = 0; i < n; i++) foreach (var side in sides) side.Call("Frames", 1);
    }

    public void Dispose() => Call("Leave");

    sealed class SideContext : AssemblyLoadContext
    {
        readonly string _dir;
        public SideContext(string dir, string name) : base(name) { _dir = dir; }
        protected override Assembly Load(AssemblyName an)
        {
            // Harmony, its MonoMod and xunit stay shared: Harmony's generated helpers only bind in one
            // context, and a test's asserts report as they do outside.
            var path = Path.Combine(_dir, an.Name + ".dll");
            bool shared = an.Name == "0Harmony" || an.Name.StartsWith("Mono") || an.Name.StartsWith("xunit");
            return File.Exists(path) && !shared ? LoadFromAssemblyPath(path) : null;
        }
    }
}
