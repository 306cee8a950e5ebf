/*
 * The card's aura is carried by its mods; this class holds the shared revive. A player who dies
 * asks the host, through a ReviveRequest, for a revive from their own card or from a living
 * holder within the card's radius. The host's Arbiter grants each holder one revive a biome and
 * each incapacitation at most one, and answers the victim with ReviveGranted; the victim wakes
 * at the holder 1.5 s later, with the card's Injury when drawbacks are on and its stamina.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Generated;
using CampfireCards.Net;

using UnityEngine;

namespace CampfireCards.Abilities;

public sealed class Ability_EternalCampfire : Ability
{
    /// <summary>Host-side record of the revives granted this run.</summary>
    public static readonly ReviveArbiter Arbiter = new ReviveArbiter();

    static float Param(string name, float fallback)
    {
        CardDef def = Array.Find(CardTable.Cards, c => c.Ability == "EternalCampfire");
        return def != null ? CardSettings.Current.Param(def, name, fallback) : fallback;
    }

    public override bool TryRevive(Character me, int incapEvent) => Request(NetSend.LocalActor, incapEvent);

    /// <summary>Asks for a revive from the first other living holder within the radius.</summary>
    public static bool RequestFromTeammate(Character me, int incapEvent)
    {
        foreach (KeyValuePair<int, List<byte>> kv in Effects.CardsByActor)
        {
            if (kv.Key == NetSend.LocalActor || !Effects.HasAbility(kv.Key, "EternalCampfire")) continue;
            if (PlayerHandler.TryGetCharacter(kv.Key, out Character holder) && !holder.data.dead
                && Vector3.Distance(holder.Center, me.Center) <= Param("radius", 15f))
                return Request(kv.Key, incapEvent);
        }
        return false;
    }

    static bool Request(int ownerActor, int incapEvent)
    {
        var m = new ReviveRequest { ownerActor = ownerActor, biome = LocalCards.Biome, incapEvent = incapEvent };
        if (NetSend.IsHost) return HostHandle(m, NetSend.LocalActor);
        NetSend.RaiseToMaster(m);
        return true;
    }

    public static bool HostHandle(ReviveRequest m, int sender)
    {
        if (!Effects.HasAbility(m.ownerActor, "EternalCampfire") || !Arbiter.TryGrant(m.ownerActor, m.biome, sender, m.incapEvent)) return false;
        NetSend.RaiseTo(new ReviveGranted { ownerActor = m.ownerActor, incapEvent = m.incapEvent }, sender);
        return true;
    }

    public static void OnGranted(Character local, ReviveGranted m)
    {
        if (local == null || !(local.data.dead || local.data.passedOut)) return;
        Plugin.Run(ReviveSoon(local, m.ownerActor));
    }

    static IEnumerator ReviveSoon(Character me, int ownerActor)
    {
        yield return new WaitForSeconds(1.5f);
        if (me == null || !(me.data.dead || me.data.passedOut)) yield break;
        Vector3 pos = PlayerHandler.TryGetCharacter(ownerActor, out Character holder) ? holder.Center : me.Center;
        Revival.ReviveAt(me, pos, CardSettings.Current.DrawbacksEnabled ? Param("injury", 0.4f) : 0f);
        me.AddStamina(Param("stamina", 0.5f));
        Ui.Hud.Toast(Deck.NameOfAbility("EternalCampfire").ToUpperInvariant() + "! " + NetSend.NameOf(ownerActor) + "'s fire brought you back.");
    }
}
