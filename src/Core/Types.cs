/*
 * Small value types the core rules pass around: a card mod in force on an actor, the pick mode,
 * and the verdicts of the pick turns and the spawn ledger.
 */
using CampfireCards.Generated;

namespace CampfireCards.Core
{
    /// <summary>One mod of an owned card, with its value after the card settings.</summary>
    public struct ActiveMod
    {
        public byte CardId;
        public int ModIndex;
        public Channel Channel;
        public ModOp Op;
        public float Value;
        public CardRarity Rarity;
    }

    /// <summary>Stored as 0 and 1 on the wire.</summary>
    public enum PickMode { Simultaneous, Turns }

    public enum PickVerdict { Ok, NoSession, StaleSession, NotInSession, AlreadyPicked, NotInHand, NotYourTurn, AlreadyClaimed }

    public enum SpawnVerdict { Ok, NotOwned, UnknownFire, AlreadySpawned }
}
