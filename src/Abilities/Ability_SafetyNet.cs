/*
 * A manual card: Activate places one revive anchor per biome at a validated spot, only while
 * grounded, not climbing, not passed out and not warping. When the player goes down, TryRevive
 * re-validates the anchor, consumes it and starts a coroutine that revives them there after 1.5 s.
 * An unused anchor is dropped when a new biome starts or the card is removed.
 */
using CampfireCards.Cards;
using CampfireCards.Core;

using UnityEngine;

namespace CampfireCards.Abilities;

// Safety Net: press the key while grounded on flat, clear ground to
// place one anchor per biome. When you go down, you wake up at the anchor 1.5 s later.
public sealed class Ability_SafetyNet : Ability
{
    readonly Charge _charge = new(manual: true);
    bool _hasAnchor;
    Vector3 _anchor;

    public override bool IsManual => true;
    public override void OnRemoved(Character me) => _hasAnchor = false;
    public override bool Activate(Character me)
    {
        // A placed anchor is checked before the charge, so it gets its own message.
        if (_hasAnchor) { Ui.Hud.Toast(Card.Name + ": anchor already placed"); return false; }
        if (!_charge.Available(LocalCards.Biome)) { Ui.Hud.Toast(AlreadyUsedThisBiome); return false; }
        var d = me.data;
        Vector3 valid;
        if (!d.isGrounded || d.isClimbingAnything || d.passedOut || me.warping || !SafeSpot.Validate(me.Center, out valid))
        { Ui.Hud.Toast(Card.Name + ": stand on solid, flat ground to place the anchor"); return false; }
        // The charge is spent only after the spot validates.
        _charge.TryUse(LocalCards.Biome);
        _hasAnchor = true;
        // Stores the position returned by validation, not the raw center.
        _anchor = valid;
        Ui.Hud.Toast(Card.Name + ": anchor placed");
        return true;
    }

    public override bool TryRevive(Character me, int incapEvent)
    {
        if (!_hasAnchor) return false;
        Vector3 source;
        // An anchor that fails re-validation is discarded, and this revive declines.
        if (!SafeSpot.Validate(_anchor, out source)) { _hasAnchor = false; Ui.Hud.Toast(Card.Name + ": the anchor spot is no longer safe"); return false; }
        _hasAnchor = false;
        Plugin.Run(ReviveSoon(me, source));
        return true;
    }

    System.Collections.IEnumerator ReviveSoon(Character me, Vector3 pos)
    {
        yield return new WaitForSeconds(1.5f);
        // Revives only if the player is still down after the wait; otherwise the anchor is kept.
        // The Injury cost applies only with drawbacks on.
        if (me != null && (me.data.passedOut || me.data.dead)) { Revival.ReviveAt(me, pos, S.DrawbacksEnabled ? P("injury", 0.4f) : 0f); Ui.Hud.Toast(Card.Name.ToUpperInvariant() + "! You woke up at your anchor."); }
        else _hasAnchor = true;
    }

    public override void OnBiomeStarted(Character me, int biome)
    {
        if (_hasAnchor) Ui.Hud.Toast(Card.Name + ": your unused anchor expired");
        // Cleared each biome, so an anchor never carries into the next one.
        _hasAnchor = false;
    }

    public override AbilityStatus Status(Character me)
    {
        string key = Plugin.SafetyNetKeyLabel;
        if (_hasAnchor) return AbilityStatus.Wait(Line(key, "revive anchor placed"));
        return BiomeCharge(_charge.Available(LocalCards.Biome), key, "place anchor on flat ground");
    }
}
