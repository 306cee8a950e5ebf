/*
 * What every net event struct offers NetSend: its event code and its payload bytes.
 */
namespace CampfireCards.Net;

public interface INetEvent
{
    byte EventCode { get; }
    byte[] Write();
}
