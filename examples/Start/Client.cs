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
        Me = Character.Spawn(name, owner);
        Plugin = new GameObject("CampfireCards").AddComponent<Plugin>();
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Frame();
    }

    public static void Press(string key)
    {
        Keyboard.current.Press(Enum.Parse<Key>(key));
        Engine.Frame();
    }

    /// <summary>Clicks the card at index in the open picker, then lets its animation play out.</summary>
    public static void Pick(int index)
    {
        var buttons = (System.Collections.Generic.List<UnityEngine.UI.Button>)typeof(CardPicker).GetField("_buttons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CardPicker.Instance);
        buttons[index].Press();
        Frames(120);
    }

    public static bool PickerOpen => CardPicker.Instance != null && CardPicker.Instance.isOpen;

    /// <summary>The names of the cards the local player owns.</summary>
    public static string Owned => string.Join(", ", System.Linq.Enumerable.Select(Effects.CardsOf(NetSend.LocalActor), id => CardSettings.Current.Card(id).Name));

    public static void StartRun() => UnityEngine.Object.FindObjectOfType<RunManager>().StartRun();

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

/// <summary>A Client in its own load context, called by method name.</summary>
public sealed class Side
{
    readonly Type _client;

    public Side(string name, string configDir)
    {
        var dir = Path.GetDirectoryName(typeof(Side).Assembly.Location);
        var context = new SideContext(dir, name);
        _client = context.LoadFromAssemblyPath(typeof(Side).Assembly.Location).GetType("Client");
        Call("Boot", name, configDir);
    }

    public object Call(string method, params object[] args) => _client.GetMethod(method).Invoke(null, args);
    public object Get(string member) => _client.GetProperty(member)?.GetValue(null) ?? _client.GetField(member).GetValue(null);

    sealed class SideContext : AssemblyLoadContext
    {
        readonly string _dir;
        public SideContext(string dir, string name) : base(name) { _dir = dir; }
        protected override Assembly Load(AssemblyName an)
        {
            var path = Path.Combine(_dir, an.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }
}
