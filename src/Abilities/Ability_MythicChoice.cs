/*
 * Defers a mythic item choice from a campfire to a later Tick. OnCampfireLit records a pending
 * choice and the fire's key, skipping the fire at which the card was acquired. Tick opens the item
 * chooser once no pick session, card picker, deck screen, chooser or blocking GUI is active. The
 * chosen item goes to the master client as a spawn request at the recorded fire. The served flag
 * bit blocks new offers and cancels a pending one.
 */
using CampfireCards.Abilities;
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Generated;
using CampfireCards.Net;
using CampfireCards.Ui;

using UnityEngine;

namespace CampfireCards.Abilities;

// At a later campfire, offers a chooser of mythic items; the host spawns
// the chosen one at that fire. Only one mythic item per run.
public sealed class Ability_MythicChoice : Ability
{
    const int MythicServed = Effects.FlagMythicServed;

    bool _pendingChoice;  // set on campfireLit, served in Tick
    /// <summary>
    /// The fire key is captured when the fire is lit, so the item spawns there even if another fire
    /// is lit before the chooser opens.
    /// </summary>
    byte _fireSegment;

    public override void OnCampfireLit(Character me, bool acquiredThisFire)
    {
        if (acquiredThisFire || me.data.dead) return;
        // Already received a Mythic this run?
        if ((Effects.Flags(NetSend.LocalActor) & MythicServed) != 0) return;
        var fire = LocalCards.LastCampfire;
        if (fire == null) return;
        _pendingChoice = true;
        _fireSegment = Hooks.FireKey(fire);
    }

    public override void Tick(Character me, float dt)
    {
        if (!_pendingChoice) return;
        if ((Effects.Flags(NetSend.LocalActor) & MythicServed) != 0) { _pendingChoice = false; return; }
        // A dead player keeps the pending choice, and it is offered once they are alive again.
        if (me.data.dead) return;
        // Wait until every other interruption layer empties. This card never preempts another reward sequence.
        if (PickSession.Active) return;
        if (CardPicker.Instance != null && CardPicker.Instance.isOpen) return;
        if (DeckScreen.Instance != null && DeckScreen.Instance.isOpen) return;
        if (ItemChooser.IsOpen) return;
        bool uiBusy = false;
        // Any exception while reading GUI state is swallowed and treated as not busy.
        try { uiBusy = GUIManager.instance != null && (GUIManager.instance.windowBlockingInput || GUIManager.instance.wheelActive); }
        catch { }
        if (uiBusy) return;
        // The flag is cleared before showing the chooser, so later ticks do not open a second one.
        // Closing without a choice does nothing until the next fire sets a new pending offer.
        _pendingChoice = false;
        // Copied into a local, so the callback keeps this fire's key even if _fireSegment changes
        // later.
        byte segment = _fireSegment;
        ItemChooser.Show(string.Format(Ui_ItemChooser.Title, Card.Name), CardTable.MythicItems,
            chosen => { NetSend.RaiseToMaster(new SpawnItem { item = chosen, segment = segment }); },
            _ => { });
    }

    public override void OnRemoved(Character me) => _pendingChoice = false;

    public override AbilityStatus Status(Character me)
    {
        if ((Effects.Flags(NetSend.LocalActor) & MythicServed) == 0)
            return AbilityStatus.Wait(Line(null, "choose a mythic item at the next fire"));
        return AbilityStatus.Wait(Line(null, "mythic item received"));
    }
}
