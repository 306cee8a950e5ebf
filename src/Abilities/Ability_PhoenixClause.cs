/*
 * Stops a fall or the kill plane from taking the player down by teleporting them to a recent
 * foothold, or else to a safe spot near base camp. It then shields against the kill plane for 4 s.
 * TryPreventFatalFall predicts whether the injury would pass the player out and triggers only
 * then, while TryPreventKillPlane triggers directly. Both refuse during a revival, and Trigger
 * spends the single charge only after finding a destination.
 */
using CampfireCards.Cards;
using CampfireCards.Core;

using Peak.Afflictions;

using UnityEngine;

namespace CampfireCards.Abilities;

// When a fall would pass you out, or you hit the kill plane, you are moved to
// the footing held over the last 2 s (or near base camp) instead. One use; 4-s shield after.
public sealed class Ability_PhoenixClause : Ability
{
    readonly Charge _charge = new(manual: false);
    float _shieldUntil;
    public static Ability_PhoenixClause Owned => LocalCards.Get<Ability_PhoenixClause>();
    /// <summary>
    /// The charge is keyed to 0 instead of the biome, so one use spans biomes.
    /// </summary>
    public bool Available => _charge.Available(0) && !Revival.Busy;
    public bool TryPreventFatalFall(
        Character me,
        float injury,
        float deferred = 0f,
        bool ignoreSkeleton = false)
    {
        if (!Available || me.data.dead || me.data.passedOut) return false;
        var afflictions = me.refs.afflictions;
        var injuryType = CharacterAfflictions.STATUSTYPE.Injury;
        float multiplier = NativeInjuryRules.Multiplier(
            me.data.isSkeleton,
            ignoreSkeleton,
            Ascents.etcDamageMultiplier);
        // Injury already queued, from the incremental status and the pending carry, counts toward
        // the prediction.
        float queuedInjury = afflictions.GetIncrementalStatus(injuryType)
            + Hooks.PendingInjuryCarry;
        if (!NativeInjuryRules.WouldPassOut(
                afflictions.statusSum,
                afflictions.GetCurrentStatus(injuryType),
                queuedInjury,
                afflictions.GetStatusCap(injuryType),
                multiplier,
                injury,
                deferred,
                Hooks.PassOutThreshold()))
            return false;
        // If no destination is found, false lets the fall proceed.
        return Trigger(me);
    }

    public bool TryPreventKillPlane(Character me)
    {
        // During the shield or a revival, this returns true while the player is alive, without
        // teleporting or spending the charge.
        if (Time.time < _shieldUntil || Revival.Busy) return !me.data.dead;
        return Available && !me.data.dead && Trigger(me);
    }

    bool Trigger(Character me)
    {
        Vector3 pos;
        // Tries a foothold held over the last 2 s first, then a safe spot near the base-camp
        // spawn.
        if (!LocalCards.RecentFoothold(2f, out pos))
        {
            try
            {
                var baseSpawn = MapHandler.CurrentBaseCampSpawnPoint;
                if (baseSpawn == null || !SafeSpot.Near(baseSpawn.position, 0f, 6f, out pos)) return false;
            }
            catch { return false; }
        }
        // The charge is spent only once a destination exists.
        _charge.TryUse(0);
        _shieldUntil = Time.time + 4f;
        Revival.TeleportTo(me, pos);
        Ui.Hud.Toast(Card.Name.ToUpperInvariant() + "! Back on safe ground.");
        return true;
    }

    public override AbilityStatus Status(Character me)
    {
        if (!_charge.Available(0)) return AbilityStatus.Wait(Line(null, "used"));
        return AbilityStatus.Ok(Line(null, "ready"));
    }
}
