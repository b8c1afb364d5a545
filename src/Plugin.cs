/*
 * Loads the add-on, stores its log source for the other classes, and attaches one injected
 * behaviour that drives both screen reskins from Unity's frame loop.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;
namespace WaterparkPcSkin;

// Dresses the park's management computers (the ticket screen and the lobby's host
// permissions screen) in the park's own art.
[BepInPlugin(Id, Name, Version)]
public sealed class Plugin : BasePlugin
{
    public const string Id = "welvotra.waterparkpcskin";
    public const string Name = "Waterpark PC Skin";
    public const string Version = "1.0.1";

    /// <summary>
    /// Set in Load; other classes log through it, so nothing may log before Load runs.
    /// </summary>
    internal static ManualLogSource L = null!;

    public override void Load()
    {
        L = Log;
        // The type is registered with the Il2Cpp runtime first, because AddComponent needs it to
        // exist there.
        ClassInjector.RegisterTypeInIl2Cpp<SkinBehaviour>();
        AddComponent<SkinBehaviour>();
        Log.LogInfo($"{Name} {Version} loaded");
    }
}

// Ticks both screens every frame; a screen that throws is logged once and then left alone.
public sealed class SkinBehaviour : MonoBehaviour
{
    /// <summary>
    /// Set after the first exception; that screen is then never ticked again.
    /// </summary>
    private bool _ticketFailed;
    private bool _lobbyFailed;

    /// <summary>
    /// Constructor taking the native object pointer, which Il2CppInterop uses to create the managed
    /// wrapper.
    /// </summary>
    public SkinBehaviour(IntPtr ptr) : base(ptr) { }

    /// <summary>
    /// Called every frame; each screen's Tick decides for itself how often it does work.
    /// </summary>
    public void Update()
    {
        if (!_ticketFailed)
            try { TicketScreen.Tick(); }
            catch (Exception e) { Plugin.L.LogError($"Ticket screen: {e}"); _ticketFailed = true; }

        if (!_lobbyFailed)
            try { LobbyScreen.Tick(); }
            catch (Exception e) { Plugin.L.LogError($"Lobby screen: {e}"); _lobbyFailed = true; }
    }
}
