/*
 * Asks the master client to spawn a configured item at the last campfire, on acquiring and at each
 * campfire. It stops once the local actor's flags carry the served bit. Each request carries the
 * item index and the fire's key as the segment.
 */
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Generated;
using Photon.Pun;

using UnityEngine;

namespace CampfireCards.Abilities;

// On acquiring and at every campfire, asks the host to spawn the
// Book of Bones at the last campfire until it has been received.
public sealed class Ability_BoneBook : Ability
{
    const int BookServed = Effects.FlagBoneBook;

    public override void OnAcquired(Character me) { if (me != null && !me.data.dead) TryRequest(); }
    public override void OnCampfireLit(Character me, bool acquiredThisFire)
    {
        if (me.data.dead) return;
        TryRequest();
    }

    void TryRequest()
    {
        // Flag bit 8 marks the book as served. Once it is set, no further requests are sent.
        if ((Effects.Flags(Net.NetSend.LocalActor) & BookServed) != 0) return;
        var fire = LocalCards.LastCampfire;
        if (fire == null) return;
        int item = Mathf.RoundToInt(P("item", 3f));
        // Indexes outside SpawnItems are rejected, so the byte cast below cannot point past the
        // table.
        if (item < 0 || item >= CardTable.SpawnItems.Length) return;
        Net.NetSend.RaiseToMaster(new Net.SpawnItem { item = (byte)item, segment = Hooks.FireKey(fire) });
    }

    public override AbilityStatus Status(Character me)
    {
        if ((Effects.Flags(Net.NetSend.LocalActor) & BookServed) == 0)
            return AbilityStatus.Wait(Line(null, "Book of Bones arrives at a campfire"));
        return AbilityStatus.Wait(Line(null, "Book of Bones received"));
    }
}
