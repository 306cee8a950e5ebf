/*
 * Splits incoming injury so that part lands now and the rest is queued to land later, reduced.
 * Configure copies the card parameters into the queue before each use, so Defer, TotalOf and
 * Preview use current values. Tick applies due entries as Injury. OnRemoved lands everything still
 * pending unless the run is resetting, then clears the queue.
 */
using CampfireCards.Cards;
using CampfireCards.Core;
using UnityEngine;

namespace CampfireCards.Abilities;

// 75% of an injury is deferred; 20 s later 80% of the deferred part lands.
public sealed class Ability_DelayedConsequences : Ability
{
    readonly DelayedInjuryQueue _queue = new();
    public static Ability_DelayedConsequences Owned => LocalCards.Get<Ability_DelayedConsequences>();

    public float Defer(float fallInjury, bool ignoreInvincibility = false, bool ignoreSkeleton = false)
    { Configure(); return _queue.Add(fallInjury, Now, ignoreInvincibility, ignoreSkeleton); }
    public float TotalOf(float fallInjury)
    { Configure(); return _queue.TotalOf(fallInjury); }
    public void Preview(float fallInjury, out float immediate, out float deferred)
    {
        Configure();
        // With defaults, 10 injury gives 2.5 now and 7.5 deferred, of which 6 lands later.
        float defer = fallInjury * _queue.DeferShare;
        immediate = fallInjury - defer;
        deferred = defer * _queue.Keep;
    }

    void Configure()
    {
        _queue.DeferShare = P("defer", 0.75f);
        _queue.Delay = P("delay", 20f);
        _queue.Keep = P("keep", 0.8f);
    }

    public override void Tick(Character me, float dt)
    {
        // Each due entry is applied with the invincibility and skeleton flags recorded when it was
        // deferred.
        _queue.CollectDue(Now, !me.data.dead, (due, ignoreInvincibility, ignoreSkeleton)
            => CardStatus.Add(
                me,
                CharacterAfflictions.STATUSTYPE.Injury,
                due,
                ignoreInvincibility,
                ignoreSkeleton));
    }
    public override void OnRemoved(Character me)
    {
        // Unless the run is resetting, everything still pending lands now.
        if (!Cards.LocalCards.Resetting && me != null)
        {
            // float.MaxValue as the time makes every pending entry due at once.
            _queue.CollectDue(
                float.MaxValue,
                !me.data.dead,
                (due, ignoreInvincibility, ignoreSkeleton) => CardStatus.Add(
                    me,
                    CharacterAfflictions.STATUSTYPE.Injury,
                    due,
                    ignoreInvincibility,
                    ignoreSkeleton));
        }
        // The queue is cleared on both paths, so a resetting run drops pending injury instead of
        // applying it.
        _queue.Clear();
    }

    public override AbilityStatus Status(Character me)
    {
        if (_queue.Pending == 0) return AbilityStatus.None;
        // The time is rounded up and floored at zero, so 0.2 s left shows 1 s and an overdue entry
        // shows 0 s.
        int seconds = Mathf.CeilToInt(Mathf.Max(0f, _queue.NextDue - Now));
        return AbilityStatus.Wait($"{Card.Name}: {Points(_queue.PendingAmount)} Injury from {_queue.Pending} {(_queue.Pending == 1 ? "fall" : "falls")} still to land, next in {seconds} s");
    }
}
