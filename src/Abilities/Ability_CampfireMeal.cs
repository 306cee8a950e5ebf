/*
 * At each lit campfire, sets the owner's Hunger status to zero unless the owner is dead.
 */
namespace CampfireCards.Abilities;

// Campfire Meal: "Each campfire gives Well-Fed."
// Every lit campfire clears Hunger; dead players are skipped.
public sealed class Ability_CampfireMeal : Ability
{
    public override void OnCampfireLit(Character me, bool acquiredThisFire)
    {
        if (me.data.dead) return;
        me.refs.afflictions.SetStatus(CharacterAfflictions.STATUSTYPE.Hunger, 0f, true);
    }
}
