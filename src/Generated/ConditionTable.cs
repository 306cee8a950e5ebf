/*
 * Pairs each card condition with two texts, stored as two parallel arrays of 16 strings: Meaning
 * gives the exact test and Shown gives the wording players read at the same index.
 */
namespace CampfireCards.Generated;

/// <summary>
/// One index picks the same condition in both arrays, so entries must be added, removed or
/// reordered in both together. The thresholds differ by index: Poison of exactly 20 meets index 5
/// (at least 20) but not index 14 (strictly above 20).
/// </summary>
public static class ConditionTable
{
    // What each condition means.
    public static readonly string[] Meaning = new string[]
    {
        "always",
        "gripping a climbable wall (not a rope or vine) without moving",
        "crouched and not moving",
        "standing on the ground",
        "Injury is at least 20",
        "Poison or Spores is at least 20",
        "climbing while holding an item",
        "not wearing a backpack",
        "wearing a backpack",
        "a living teammate is within the card's radius",
        "no living teammate is within the card's radius",
        "far from every living teammate (outside the huddle radius)",
        "Momentum Fiend's sprint bonus is active",
        "Pulse Climber's 2-second boost is active",
        "Poison is strictly above 20",
        "wall-climbing on a surface that applies Cold (blue ice)",
    };

    // The shown wording for each condition.
    public static readonly string[] Shown = new string[]
    {
        "always",
        "you hang still on a wall",
        "you crouch and stay still",
        "you're on the ground",
        "you have 20+ Injury",
        "you have 20+ Poison or Spores",
        "you climb with an item in your hands",
        "you don't wear a backpack",
        "you wear a backpack",
        "a teammate is near you",
        "no teammate is near you",
        "you're far from every teammate",
        "your sprint speed-up is on",
        "your climbing boost is on",
        "you have more than 20 Poison",
        "you climb on blue ice",
    };
}
