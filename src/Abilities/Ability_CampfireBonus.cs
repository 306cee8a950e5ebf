/*
 * Adds the bonus as extra stamina at each lit campfire, skipped while the owner is dead.
 */
namespace CampfireCards.Abilities;

// Campfire Bonus: "Gain stamina when lighting a campfire."
public sealed class Ability_CampfireBonus : Ability
{
    public override void OnCampfireLit(Character me, bool acquiredThisFire)
    {
        if (me.data.dead) return;
        me.AddExtraStamina(P("bonus", 0.15f));
    }
}
