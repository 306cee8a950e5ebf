/*
 * Maps a received event code to the matching struct's Read and passes the decoded value, along
 * with the sender, to the NetHandlers method for that event. Each matched case returns true only
 * after its handler has returned. Decoding errors from Read, such as InvalidDataException or
 * EndOfStreamException, are not caught here and reach the caller.
 */
namespace CampfireCards.Net;


/// <summary>Decodes one event and hands it to its handler; false for a code outside our range.</summary>
public static class NetDispatcher
{
    /// <summary>
    /// sender is passed unchanged to every handler, and data must be a payload in the layout that
    /// this code's struct writes, because the code alone chooses which Read parses it.
    /// </summary>
    public static bool Dispatch(byte code, byte[] data, int sender)
    {
        switch (code)
        {
            case Hello.Code: NetHandlers.OnHello(Hello.Read(data), sender); return true;
            case PickSessionStart.Code: NetHandlers.OnPickSessionStart(PickSessionStart.Read(data), sender); return true;
            case PickMade.Code: NetHandlers.OnPickMade(PickMade.Read(data), sender); return true;
            case StateSync.Code: NetHandlers.OnStateSync(StateSync.Read(data), sender); return true;
            case Arrival.Code: NetHandlers.OnArrival(Arrival.Read(data), sender); return true;
            case StateRequest.Code: NetHandlers.OnStateRequest(StateRequest.Read(data), sender); return true;
            case CardsGranted.Code: NetHandlers.OnCardsGranted(CardsGranted.Read(data), sender); return true;
            case SessionEnd.Code: NetHandlers.OnSessionEnd(SessionEnd.Read(data), sender); return true;
            case CardSacrificed.Code: NetHandlers.OnCardSacrificed(CardSacrificed.Read(data), sender); return true;
            case SkipNextPick.Code: NetHandlers.OnSkipNextPick(SkipNextPick.Read(data), sender); return true;
            case ReviveRequest.Code: NetHandlers.OnReviveRequest(ReviveRequest.Read(data), sender); return true;
            case ReviveGranted.Code: NetHandlers.OnReviveGranted(ReviveGranted.Read(data), sender); return true;
            case InjuryShare.Code: NetHandlers.OnInjuryShare(InjuryShare.Read(data), sender); return true;
            case BonusStamina.Code: NetHandlers.OnBonusStamina(BonusStamina.Read(data), sender); return true;
            case SpawnItem.Code: NetHandlers.OnSpawnItem(SpawnItem.Read(data), sender); return true;
            case RevivedBy.Code: NetHandlers.OnRevivedBy(RevivedBy.Read(data), sender); return true;
            case PickRequest.Code: NetHandlers.OnPickRequest(PickRequest.Read(data), sender); return true;
            case PickSkipped.Code: NetHandlers.OnPickSkipped(PickSkipped.Read(data), sender); return true;
            case CardPenalty.Code: NetHandlers.OnCardPenalty(CardPenalty.Read(data), sender); return true;
            case CardRewardUsed.Code: NetHandlers.OnCardRewardUsed(CardRewardUsed.Read(data), sender); return true;
            case SessionMirror.Code: NetHandlers.OnSessionMirror(SessionMirror.Read(data), sender); return true;
            // An unmatched code returns false without reading data, so the caller can route that
            // event elsewhere.
            default: return false;
        }
    }
}
