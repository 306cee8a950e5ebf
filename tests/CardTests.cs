/*
 * Checks that owning a card records it by display name and changes the character: DeepLungs shows
 * as Cookie Addiction and raises max stamina to 1.3, and DesertBlood turns an added 0.25 Hot into
 * 0.075.
 */
using CampfireCards.Cards;
using UnityEngine;
using Xunit;

public class CardTests
{
    [Fact]
    public void APickedCardIsRecordedAndItsStatsApplyToTheCharacter()
    {
        using var host = Sides.Owning("DeepLungs");
        Assert.Equal("Cookie Addiction", host.Get("Owned"));
        Assert.Equal(1.3f, host.Run(static () => Character.localCharacter.GetMaxStamina()), 3);
    }

    [Fact]
    public void AHeatCardScalesTheHeatTheCharacterBuildsUp()
    {
        using var host = Sides.Owning("DesertBlood");
        host.Run(static () => { Character.localCharacter.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Hot, 0.25f); });
        Assert.Equal(0.075f, (float)host.Call("Status", "Hot"), 3);
    }
}
