/*
 * Helpers the cards share for changing the character directly. CardStatus adds and removes
 * statuses in raw mode, so the status hooks neither scale nor share what a card itself applies;
 * Penalty is the drawback form of Add and does nothing with drawbacks off. Revival brings a
 * downed player back at a spot and TeleportTo moves one without fall damage. SafeSpot accepts a
 * spot with a real position and finds spots in a ring around a centre or a campfire.
 */
using System;
using CampfireCards.Cards;
using CampfireCards.Core;

using UnityEngine;

namespace CampfireCards.Abilities;

public static class CardStatus
{
    /// <summary>True while a card changes statuses itself; the status hooks pass those through.</summary>
    public static bool Raw { get; private set; }

    public static void Add(Character c, CharacterAfflictions.STATUSTYPE t, float amount, bool ignoreInvincibility = false, bool ignoreSkeleton = false)
    {
        if (c == null || amount <= 0f) return;
        Raw = true;
        try { c.refs.afflictions.AddStatus(t, amount, false, true, ignoreInvincibility, ignoreSkeleton); }
        finally { Raw = false; }
    }

    public static void Penalty(Character c, CharacterAfflictions.STATUSTYPE t, float amount)
    {
        if (CardSettings.Current.DrawbacksEnabled) Add(c, t, amount);
    }

    public static void Remove(Character c, CharacterAfflictions.STATUSTYPE t, float amount)
    {
        if (c == null || amount <= 0f) return;
        Raw = true;
        try { c.refs.afflictions.SubtractStatus(t, amount); }
        finally { Raw = false; }
    }

    public static float Get(Character c, CharacterAfflictions.STATUSTYPE t) => c.refs.afflictions.GetCurrentStatus(t);
}

public static class Revival
{
    static float _busyUntil = -1f;

    /// <summary>True for a second after a revival, while the revived player settles.</summary>
    public static bool Busy => Time.time < _busyUntil;

    public static void ReviveAt(Character me, Vector3 pos, float injury)
    {
        _busyUntil = Time.time + 1f;
        TeleportTo(me, pos);
        if (me.data.dead)
        {
            me.data.dead = false;
            Character.ApplyPostReviveStatus(me.refs.afflictions);
        }
        me.RPCA_UnPassOut();
        CardStatus.Add(me, CharacterAfflictions.STATUSTYPE.Injury, injury);
    }

    public static void TeleportTo(Character me, Vector3 pos)
    {
        me.transform.position = pos;
        me.refs.movement.fallSpeed = 0f;
        me.data.sinceGrounded = 0f;
    }
}

public static class SafeSpot
{
    /// <summary>A spot counts when it is a real position; the spot itself is returned.</summary>
    public static bool Validate(Vector3 spot, out Vector3 valid)
    {
        valid = spot;
        return float.IsFinite(spot.x) && float.IsFinite(spot.y) && float.IsFinite(spot.z);
    }

    /// <summary>The spot halfway between min and max metres out from the centre, if it validates.</summary>
    public static bool Near(Vector3 center, float min, float max, out Vector3 pos) => Ring(center, (min + max) / 2f, 0, out pos);

    /// <summary>A spot 3 m from the fire; salt turns it, so items spawned together do not stack.</summary>
    public static bool NearCampfire(Campfire fire, int salt, out Vector3 pos, out Vector3 facing)
    {
        facing = fire.transform.position;
        return Ring(facing, 3f, salt, out pos);
    }

    static bool Ring(Vector3 center, float radius, int salt, out Vector3 pos)
    {
        float angle = salt * 2.39996f;
        return Validate(center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius, out pos);
    }
}
