/*
 * Banks, per status index, the part of each scaled status change that falls short of a whole 0.025
 * tick, and hands back amounts that add up to whole ticks.
 */
using System;

namespace CampfireCards.Core;

/// Keeps, per status, the fraction that scaled amounts leave below a whole tick, so small
/// amounts accumulate across ticks instead of being lost.
public sealed class StatusCarry
{
    public const float Step = 0.025f; // the smallest status tick

    // Forgives the float read-back, so a total a hair under a whole step still counts as one.
    private const float Epsilon = 1e-5f;

    private readonly float[] _carry;

    public StatusCarry(int statuses) => _carry = new float[statuses];

    public float Of(int status) => (uint)status < (uint)_carry.Length ? _carry[status] : 0;
    public void Clear(int status) { if ((uint)status < (uint)_carry.Length) _carry[status] = 0; }

    public void Reset() => Array.Clear(_carry, 0, _carry.Length);

    /// Adds the bank to the pending value and the increment. Below one step the bank is spent and
    /// returned with the increment; otherwise whole steps are delivered and the remainder banked.
    /// resetPending tells the caller to write the delivered value back.
    public float Route(int status, float pending, float amount, out bool resetPending)
    {
        // Unlike Of and Clear, this does no range check, so an out-of-range status throws.
        var carry = _carry[status];
        var target = Math.Max(0f, pending) + carry + amount;
        // Example: with no pending value, carry 0.01 and amount 0.005, the target is 0.015, which
        // is below one step, so 0.015 is returned and the bank is emptied.
        if (target < Step - Epsilon)
        {
            _carry[status] = 0;
            resetPending = false;
            return amount + carry;
        }
        // Example: pending 0.02, carry 0.01 and amount 0.03 give 0.06, so two steps (0.05) are
        // delivered and 0.01 is banked.
        var deliver = (float)Math.Floor((target + Epsilon) / Step) * Step;
        _carry[status] = Math.Max(0f, target - deliver);
        resetPending = true;
        // Lifting the result by Epsilon lets it read back as a full whole step.
        return deliver + Epsilon;
    }

    /// Schedules a whole deposit, keeping the remainder for the next.
    public void Bank(int status, float pending, float amount)
    {
        var target = Math.Max(0f, pending) + amount;
        // A total below one step returns without changing the bank.
        if (target < Step) return;
        var whole = (float)Math.Floor(target / Step) * Step;
        // Only the remainder is added to the bank; for example, 0.06 banks 0.01.
        _carry[status] += Math.Max(0f, target - whole);
    }

    /// Splits carry plus scaled into whole units, keeping the fraction in carry.
    public static int Whole(ref float carry, float scaled)
    {
        var target = Math.Max(0f, carry + scaled);
        // The 1e-4 slack lets a total such as 0.99995 count as one whole unit. Example: carry 0.7
        // plus scaled 0.5 returns 1 and leaves carry at 0.2.
        var whole = (int)Math.Floor(target + 1e-4f);
        carry = Math.Max(0f, target - whole); // clamps float read-back, which can leave -1.4E-07
        return whole;
    }
}
