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
}
