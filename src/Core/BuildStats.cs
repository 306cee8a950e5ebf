/*
 * Turns merged per-channel stat values into a recap of what a build changed. StatComposites holds
 * the channel products, and the recap's rows call several of them. BuildStats builds one static
 * row table a single time, from those composites plus a plain row for every channel no composite
 * reads. Lines walks that table against two results, now and always, and keeps only the rows that
 * moved; Say and Format then render a value as deck phrases or compact numbers, and CardCopy holds
 * small text formatters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using CampfireCards.Generated;

namespace CampfireCards.Core
{
    public static class StatComposites
    {
        // Most stamina bar pieces the UI can draw.
        public const float MaxBarFrame = 1.9f;

        // Injury multipliers compose: the configured side times the all-sides bonus.
        public static float Injury(ModResult r, bool fall)
        {
            // Fall selects fallInjury, otherwise nonFallInjury, and that is multiplied by
            // allInjury: 0.8 × 0.5 gives 0.4.
            return (fall ? r[Channel.fallInjury] : r[Channel.nonFallInjury]) * r[Channel.allInjury];
        }

        // Negative-status gain: the rate channel times the common resistance multiplier.
        public static float StatusGain(ModResult r, Channel rate)
        {
            // Both factors multiply, so a zero in either stops the gain; a rate of 1.5 with a
            // resistance of 0.6 gives 0.9.
            return r[rate] * r[Channel.negativeStatusRate];
        }

        // The item in hand weighs the item-weight channel times the held-item-weight channel.
        public static float HeldItemWeight(ModResult r)
        {
            return r[Channel.itemWeight] * r[Channel.heldItemWeight];
        }

        // Movement weight: the summed backpack and explorer weights, their shared multiplier, then additive lift.
        public static float CarriedWeight(ModResult r, float carried, float held, float backpackContents, float scout, float stuck, float lift = 0f)
        {
            // itemWeight scales the item weights, and the held and backpack parts also get their
            // own channels; scout weight uses only carryScoutWeight and stuck is not scaled until
            // totalWeight scales the whole sum. Lift only ever lowers the result, because positive
            // lift adds 0. Example: itemWeight 0.5, carried 2, held 1 at ×2, backpack 4 at ×0.5,
            // scout 1 at ×1, stuck 0, total 1 and lift −0.3 give (0.5 × 6 + 1) × 1 − 0.3 = 3.7.
            return (r[Channel.itemWeight] * (carried + held * r[Channel.heldItemWeight] + backpackContents * r[Channel.backpackItemWeight]) + scout * r[Channel.carryScoutWeight] + stuck) * r[Channel.totalWeight] + Math.Min(0f, lift);
        }

        // Stamina cost: the usage multiplier again on the climb sub-multiplier when climbing.
        public static float StaminaCost(ModResult r, bool climbing)
        {
            // When not climbing the result is staminaUsage alone; climbing multiplies in
            // climbStamina, so 0.8 × 0.5 gives 0.4.
            return r[Channel.staminaUsage] * (climbing ? r[Channel.climbStamina] : 1f);
        }

        // Food nutrition: the food multiplier times the cooked or uncooked multiplier.
        public static float FoodNutrition(ModResult r, bool cooked)
        {
            // Cooked food with 1.2 and 1.5 gives 1.8.
            return r[Channel.foodHunger] * (cooked ? r[Channel.cookedFoodHunger] : r[Channel.uncookedFoodHunger]);
        }

        // Thorns gain, scaled like any other negative status; a gain at or below zero cancels it.
        public static float Thorns(ModResult r)
        {
            return StatusGain(r, Channel.thornsRate);
        }

        public static bool CancelsStatus(float scaledAmount)
        {
            // Zero counts as cancelling, not only negative amounts.
            return scaledAmount <= 0f;
        }

        // The number of bar pieces drawn: the capped maximum stamina, or the statuses when they are more.
        public static float BarFrame(float maxStaminaBonus, float statusSum)
        {
            // 1 + bonus is capped at 1.9 and floored at 0.05, then the status sum wins if it is
            // larger: bonus 1.5 gives 1.9, adding statuses of 2.2 gives 2.2, and bonus −1 gives
            // 0.05.
            return Math.Max(Math.Max(0.05f, Math.Min(1f + maxStaminaBonus, MaxBarFrame)), statusSum);
        }

        // How far the bar's own pieces slide.
        public static float BarSegmentsShift(float maxStaminaBonus, float fullWidth)
        {
            // The bonus is clamped to −0.95..0.9, whose upper end equals MaxBarFrame − 1, then
            // scaled by the width: a bonus of 0.5 at width 600 slides 300.
            return Math.Min(Math.Max(-0.95f, maxStaminaBonus), 0.9f) * fullWidth;
        }
    }

    // The deck's own words for one channel: the more/less/never phrases and which way is better.
    public struct StatWords
    {
        public string More;

        public string Less;

        public string Never;

        public bool HigherIsBetter;

        public static StatWords Of(Channel c)
        {
            // Reads the table at the channel's numeric value, so the table's entries must sit in
            // Channel order.
            ChannelDef d = ChannelTable.Defs[(int)c];
            return new StatWords
            {
                More = d.More,
                Less = d.Less,
                Never = d.Never,
                HigherIsBetter = d.HigherIsBetter
            };
        }
    }

    // One stat the player's cards actually changed: a sum (+x), or a multiplier (xN), plus the draw's
    // own words for it and the unit names a couple of rows need.
    public struct StatLine
    {
        public string Label;

        public float Now;

        // The value the build always gives.
        public float Always;

        public bool IsMul;

        public string Unit;

        public StatWords Words;

        // Some card's line is random or its condition isn't met right now, so the total shown is not
        // what the build always gives.
        public bool Conditional
        {
            // Uses the same 0.0005 tolerance as the neutral checks, so rounding noise does not
            // flag a line.
            get { return Math.Abs(Now - Always) > 0.0005f; }
        }
    }

    // The recap of one build - the single place every stat gets a name and a composite (Injury = fall
    // or other roll times all-injury bonus, weight blends carried and worn items, food includes cooked
    // and uncooked). Reads the merged channels.
    public static class BuildStats
    {
        // Words for the row that has no channel phrase of its own; every other row takes its channel's.
        private static readonly StatWords OtherStatuses = new StatWords
        {
            More = "Other statuses build up {0} faster",
            Less = "Other statuses build up {0} slower",
            Never = "Other statuses never build up",
            HigherIsBetter = false
        };

        // Channels the catch-all rows leave out of the recap.
        private static readonly string[] NotApplied = { "invSlots" };

        /// <summary>
        /// Uses lists every channel the row reads; the first supplies the row's words, and
        /// BuildRows counts all of them as covered.
        /// </summary>
        private struct Row
        {
            public string Label;

            public bool IsMul;

            public string Unit;

            public StatWords Words;

            public Func<ModResult, float> Get;

            public Channel[] Uses;
        }

        private static Row Mul(string label, Func<ModResult, float> get, params Channel[] uses)
        {
            // uses[0] must exist, so a row built with no channels fails here when the table is
            // first built.
            return new Row { Label = label, IsMul = true, Words = StatWords.Of(uses[0]), Get = get, Uses = uses };
        }

        private static Row Ch(Channel c, string unit = null)
        {
            ChannelDef d = ChannelTable.Defs[(int)c];
            // The getter closes over c, so each plain row reads only its own channel.
            return new Row
            {
                Label = d.Label,
                IsMul = d.IsMul,
                Unit = unit,
                Words = StatWords.Of(c),
                Get = r => r[c],
                Uses = new[] { c }
            };
        }

        // One row per thing the recap can show, built from the same channel table everything else
        // reads, so a channel can never be left off the recap. The composites follow the game's own
        // multiplications; the negative status rates get their own rows.
        private static Row[] BuildRows()
        {
            // The list order is the recap's display order, because Lines walks Rows from front to
            // back.
            var rows = new List<Row>
            {
                Ch(Channel.sprintSpeed),
                Ch(Channel.jumpHeight),
                Ch(Channel.climbSpeed),
                Mul("Climbing stamina cost", r => StatComposites.StaminaCost(r, true),
                    Channel.climbStamina, Channel.staminaUsage),
                Mul("Sprinting stamina cost", r => r[Channel.sprintStamina] * r[Channel.staminaUsage],
                    Channel.sprintStamina, Channel.staminaUsage),
                Ch(Channel.staminaUsage),
                Ch(Channel.regenRate),
                Ch(Channel.regenDelay, "seconds"),
                Ch(Channel.maxStamina, "stamina"),
                Ch(Channel.bonusStaminaGain),
                Mul("Fall Injury received", r => StatComposites.Injury(r, true),
                    Channel.fallInjury, Channel.allInjury),
                Mul("Other Injury received", r => StatComposites.Injury(r, false),
                    Channel.nonFallInjury, Channel.allInjury),
                Mul("Carried item weight", r => r[Channel.itemWeight] * r[Channel.totalWeight],
                    Channel.itemWeight, Channel.totalWeight),
                Mul("Item in hand weight",
                    r => StatComposites.HeldItemWeight(r) * r[Channel.totalWeight],
                    Channel.heldItemWeight, Channel.itemWeight, Channel.totalWeight),
                Mul("Backpack contents weight",
                    r => r[Channel.itemWeight] * r[Channel.backpackItemWeight] * r[Channel.totalWeight],
                    Channel.backpackItemWeight, Channel.itemWeight, Channel.totalWeight),
                Mul("Carried scout weight",
                    r => r[Channel.carryScoutWeight] * r[Channel.totalWeight],
                    Channel.carryScoutWeight, Channel.totalWeight),
                Mul("Cooked food nutrition", r => StatComposites.FoodNutrition(r, true),
                    Channel.cookedFoodHunger, Channel.foodHunger),
                Mul("Uncooked food nutrition", r => StatComposites.FoodNutrition(r, false),
                    Channel.uncookedFoodHunger, Channel.foodHunger)
            };
            // The status rates times the negative-status resistance.
            foreach (Channel c in new[]
            {
                Channel.hungerRate, Channel.coldRate, Channel.heatRate, Channel.poisonRate,
                Channel.sporesRate, Channel.drowsyRate, Channel.thornsRate, Channel.curseRate,
                Channel.petrifyRate
            })
            {
                // Each rate row takes its label and words from the rate channel, which is listed
                // first.
                rows.Add(Mul(ChannelTable.Defs[(int)c].Label,
                    r => StatComposites.StatusGain(r, c), c, Channel.negativeStatusRate));
            }
            Row st = Mul("Other negative statuses", r => r[Channel.negativeStatusRate],
                Channel.negativeStatusRate);
            // Row is a struct, so the words must be swapped before Add copies it into the list.
            st.Words = OtherStatuses;
            rows.Add(st);

            // Every channel no row uses yet gets a plain row of its own, bar the ones left out.
            var used = new HashSet<Channel>();
            // Because every channel a row reads is collected, channels such as climbStamina or
            // allInjury, which appear only inside composites, get no plain row.
            foreach (Row r in rows)
                foreach (Channel c in r.Uses)
                    used.Add(c);
            // NotApplied is matched against the enum name as text, so invSlots is skipped by name.
            foreach (ChannelDef d in ChannelTable.Defs)
                if (!used.Contains(d.Id) && Array.IndexOf(NotApplied, d.Id.ToString()) < 0)
                    rows.Add(Ch(d.Id));

            return rows.ToArray();
        }

        /// <summary>
        /// Built a single time when BuildStats is first touched; every Lines call reuses the same
        /// array.
        /// </summary>
        private static readonly Row[] Rows = BuildRows();

        // The stats the build actually moved, in row order: now (this client's own cards) and always.
        public static List<StatLine> Lines(ModResult now, ModResult always)
        {
            var result = new List<StatLine>();
            foreach (Row r in Rows)
            {
                float n = r.Get(now);
                float a = r.Get(always);
                float neutral = r.IsMul ? 1f : 0f;
                // A row is dropped only when now and always both sit within 0.0005 of neutral (1
                // for multipliers, 0 for sums); now 1.2 with always 1.0 stays and reads as
                // conditional.
                if (Math.Abs(n - neutral) < 0.0005f && Math.Abs(a - neutral) < 0.0005f)
                    continue;
                result.Add(new StatLine { Label = r.Label, Now = n, Always = a, IsMul = r.IsMul, Unit = r.Unit, Words = r.Words });
            }
            return result;
        }

        // Unit for a channel row (only two rows are in seconds / stamina).
        public static string UnitOf(Channel c)
        {
            // Matches the units BuildRows gives regenDelay and maxStamina; every other channel
            // gets null.
            switch (c)
            {
                case Channel.regenDelay:
                    return "seconds";
                case Channel.maxStamina:
                    return "stamina";
                default:
                    return null;
            }
        }

        // Whether a number is the no-change value (0 for sums, 1 for multipliers).
        public static bool IsNeutral(float v, bool isMul)
        {
            return Math.Abs(v - (isMul ? 1f : 0f)) < 0.0005f;
        }

        // Whether a changed number is good: being above the no-change value agrees with the
        // higher-is-better flag.
        public static bool Helps(float v, bool isMul, StatWords w)
        {
            // Compares strictly against neutral, so a neutral value returns the opposite of
            // HigherIsBetter; the result means something only once IsNeutral says the value
            // changed. Injury at ×0.8 with HigherIsBetter false gives true.
            return (v > (isMul ? 1f : 0f)) == w.HigherIsBetter;
        }

        // One changed number in the deck's own words; null when the number is the no-change value.
        // A multiplier at zero uses the never phrase where there is one.
        public static string Say(float v, bool isMul, string unit, StatWords w)
        {
            if (IsNeutral(v, isMul))
                return null;
            CultureInfo ci = CultureInfo.InvariantCulture;
            // The sign is carried only by choosing More or Less; every amount below is printed as
            // an absolute value.
            bool up = v > (isMul ? 1f : 0f);
            string amount;
            if (isMul)
            {
                // Any multiplier under 0.0005, negatives included, reads as the never phrase when
                // one exists; without one, 0 becomes 100% with the Less phrase.
                if (v < 0.0005f && !string.IsNullOrEmpty(w.Never))
                    return w.Never;
                // 1.25 gives 25% and 0.8 gives 20%.
                amount = (Math.Abs(v - 1f) * 100f).ToString("0.#", ci) + "%";
            }
            else if (unit == "seconds")
            {
                float s = Math.Abs(v);
                // 1 gives "1 second" and 2.5 gives "2.5 seconds"; the singular is used only within
                // 0.005 of one.
                amount = s.ToString("0.##", ci) + (Math.Abs(s - 1f) < 0.005f ? " second" : " seconds");
            }
            else
            {
                // Stamina sums are shown times 100, so 0.25 gives 25; other sums print as they
                // are.
                amount = (Math.Abs(v) * (unit == "stamina" ? 100f : 1f)).ToString("0.#", ci);
            }
            return string.Format(up ? w.More : w.Less, amount);
        }

        public static string Say(StatLine l, float v)
        {
            return Say(v, l.IsMul, l.Unit, l.Words);
        }

        // A changed number at the deck's precision.
        public static string Format(float v, bool isMul, string unit)
        {
            // Unlike Say, there is no neutral check: 0.5 gives x0.5, 1 gives x1, and anything
            // under 0.0005 gives none.
            if (isMul)
                return (v < 0.0005f ? "none" : "x" + v.ToString("0.##", CultureInfo.InvariantCulture));
            if (unit == "seconds")
                return (v >= 0f ? "+" : "") + v.ToString("0.##", CultureInfo.InvariantCulture) + " s";
            float disp = unit == "stamina" ? v * 100f : v;
            // A stamina value of 0.25 gives +25.
            return (disp >= 0f ? "+" : "") + disp.ToString("0.#", CultureInfo.InvariantCulture);
        }
    }

    // Pure text helpers the deck's UIs share.
    public static class CardCopy
    {
        // Paints the bound key into a text's {key}, or [unbound] when there is none.
        public static string WithKey(string text, string key)
        {
            // A null text becomes empty; both an empty key and the literal None count as unbound,
            // and only the exact {key} token is replaced.
            return (text ?? "").Replace("{key}", string.IsNullOrEmpty(key) || key == "None" ? "[unbound]" : key);
        }

        // A 0..1 card amount as the counter's point count.
        public static string Points(float amount)
        {
            // 0.345 gives 34.5, with at most one decimal.
            return (amount * 100f).ToString("0.#", CultureInfo.InvariantCulture);
        }

        // Whole seconds rounded up as m:ss.
        public static string Countdown(float seconds)
        {
            // Negative time clamps to 0 and fractions round up, so 61.2 gives 1:02; minutes don't
            // wrap, so 3600 gives 60:00.
            int total = (int)Math.Ceiling(Math.Max(0f, seconds));
            return (total / 60).ToString(CultureInfo.InvariantCulture) + ":" +
                   (total % 60).ToString("00", CultureInfo.InvariantCulture);
        }
    }
}
