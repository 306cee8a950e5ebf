/*
 * The data types the generated tables are written in: rarities, the mods a card carries (channel,
 * operation, condition, target), channel and theme descriptions, sound recipes and art layers.
 * Enum members follow the order of their tables, so a value casts straight to its table index.
 */
namespace CampfireCards.Generated
{
    /// <summary>Indexes RarityWeights and RarityColors.</summary>
    public enum CardRarity : byte { Common, Uncommon, Rare, Legendary, Mythic }

    public enum ModOp : byte { mul, add, set }

    public enum ModTarget : byte { self, team, teamAndSelf }

    /// <summary>In the order of ConditionTable.Meaning and Shown.</summary>
    public enum Condition : byte
    {
        always, hangingStill, crouchStill, grounded, injury20, poisonOrSpores20, climbingWithItem, noBackpack,
        wearingBackpack, teammateNear, noTeammateNear, separatedFromTeam, momentumActive, pulseActive,
        poisonAbove20, climbingColdSurface,
    }

    /// <summary>In the order of ChannelTable.Defs.</summary>
    public enum Channel : byte
    {
        maxStamina, climbStamina, sprintStamina, climbSpeed, sprintSpeed, jumpHeight, slipForce, grabReach,
        helpReach, regenRate, regenDelay, fallInjury, nonFallInjury, allInjury, hungerRate, coldRate, heatRate,
        poisonRate, sporesRate, drowsyRate, thornsRate, curseRate, petrifyRate, negativeStatusRate, heatDecay,
        coldDecay, poisonDecay, sporesDecay, itemWeight, heldItemWeight, carryScoutWeight, foodHunger,
        cookedFoodHunger, healReceived, healGiven, healSelfUse, bonusStaminaGain, invSlots, huddleStrength,
        staminaUsage, dynamiteInjury, thornRemovalTime, reviveCurse, totalWeight, backpackItemWeight,
        uncookedFoodHunger, carriedDeathRate,
    }

    public enum CapGroup : byte { none, maxStamina, staminaCost }

    public sealed class ModDef
    {
        public Channel Channel;
        public ModOp Op;
        public float Value;
        public Condition When;
        public ModTarget Target;
    }

    public sealed class ChannelDef
    {
        public Channel Id;
        public string Label;
        public bool IsMul;
        public CapGroup Cap;
        public bool HigherIsBetter;
        public string More;
        public string Less;
        public string Never;
    }

    public sealed class ThemeDef
    {
        public string Id;
        public Rgba Frame;
        public Rgba Bg;
        public Rgba Accent;
    }

    public sealed class SoundDef
    {
        public string Id;
        public string Kind;
        public float Duration;
        public float[] Freqs;
        public float Volume;
    }

    public enum ArtShape : byte { circle, ring, triangle, diamond, star, spark, plus, chevron, crescent, drop, flame, rounded, shield, wave }

    public enum ArtColor : byte { frame, bg, accent, dark, white }

    public enum ArtAnim : byte { none, bob, pulse, spin, sway, slide, flicker, drift, orbit }

    public sealed class ArtLayer
    {
        public ArtShape Shape;
        public ArtColor Color;
        public float W, H, X, Y, Rot;
        public ArtAnim Anim;
        public float Amp, Speed, Phase, Alpha;
    }

    public sealed class ArtMotif
    {
        public string Id;
        public ArtLayer[] Layers;
    }
}
