/*
 * Defines one struct per network event, each pairing a fixed event code with Write, which
 * serializes the fields through a BinaryWriter into a byte array, and a static Read, which
 * rebuilds the struct from such an array. Read must consume fields in exactly the order Write
 * emits them, because the payload carries no field names or tags; only arrays and strings carry a
 * length prefix. Arrays go out as a 4-byte count followed by their elements, and Read checks each
 * count against the bytes left before allocating. NetDispatcher switches on the Code constants to
 * pick which Read to call.
 */
namespace CampfireCards.Net;

using System.IO;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Write follows field declaration order, with sessionId between pickFlags and penaltyCounts;
/// moving a field in Write without the same move in Read shifts every later value. Example: actors
/// [5,7], counts [1,2], cards null, pickFlags [0], sessionId 3 and both penalty arrays null give
/// 12+6+4+5+4+4+4 = 39 bytes.
/// </summary>
public struct StateSync : INetEvent
{
    /// <summary>
    /// Event codes must differ across all structs because NetDispatcher uses them as case labels,
    /// and a duplicate value fails to compile there.
    /// </summary>
    public const byte Code = NetCodes.StateSync;
    /// <summary>
    /// Neither Write nor Read consults Reliable or Receivers, so changing them leaves the byte
    /// layout untouched.
    /// </summary>
    public const bool Reliable = true;
    public const string Receivers = "target";
    /// <summary>
    /// Each actor takes 4 bytes on the wire, unlike the byte arrays that follow, which is why Read
    /// bounds this count differently.
    /// </summary>
    public int[] actors;
    public byte[] counts, cards, pickFlags;
    public int sessionId;
    public byte[] penaltyCounts, penaltyVariants;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        // A null array is written as count 0 with no elements, so Read always yields an empty
        // array here, never null, and a receiver cannot tell null from empty.
        w.Write(actors == null ? 0 : actors.Length);
        if (actors != null) foreach (var v in actors) w.Write(v);
        w.Write(counts == null ? 0 : counts.Length);
        // BinaryWriter.Write(byte[]) emits only the raw bytes with no prefix of its own, so the
        // count written just before is the only length marker.
        if (counts != null) w.Write(counts);
        w.Write(cards == null ? 0 : cards.Length);
        if (cards != null) w.Write(cards);
        w.Write(pickFlags == null ? 0 : pickFlags.Length);
        if (pickFlags != null) w.Write(pickFlags);
        w.Write(sessionId);
        w.Write(penaltyCounts == null ? 0 : penaltyCounts.Length);
        if (penaltyCounts != null) w.Write(penaltyCounts);
        w.Write(penaltyVariants == null ? 0 : penaltyVariants.Length);
        if (penaltyVariants != null) w.Write(penaltyVariants);
        // ToArray copies the stream's content, so it runs after Flush has pushed the writer's
        // output into ms.
        w.Flush();
        return ms.ToArray();
    }
    public static StateSync Read(byte[] data)
    {
        var v = new StateSync();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        int n = r.ReadInt32();
        // Integer division limits the count to the whole 4-byte values that remain: with 10 bytes
        // left, 2 actors pass and 3 throws InvalidDataException. Negative counts are rejected too.
        // A payload that ends inside a fixed field instead surfaces as EndOfStreamException from
        // ReadInt32.
        if (n < 0 || n > (ms.Length - ms.Position) / 4) throw new InvalidDataException("v.actors: bad length " + n);
        v.actors = new int[n];
        for (int i = 0; i < n; i++) v.actors[i] = r.ReadInt32();
        n = r.ReadInt32();
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.counts: bad length " + n);
        // Because n never exceeds the remaining byte count, ReadBytes returns exactly n bytes
        // rather than a shorter array.
        v.counts = r.ReadBytes(n);
        n = r.ReadInt32();
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.cards: bad length " + n);
        v.cards = r.ReadBytes(n);
        n = r.ReadInt32();
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.pickFlags: bad length " + n);
        v.pickFlags = r.ReadBytes(n);
        // sessionId is read here, between the pick flags and the penalty arrays, because Write
        // emits it at this point.
        v.sessionId = r.ReadInt32();
        n = r.ReadInt32();
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.penaltyCounts: bad length " + n);
        v.penaltyCounts = r.ReadBytes(n);
        n = r.ReadInt32();
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.penaltyVariants: bad length " + n);
        v.penaltyVariants = r.ReadBytes(n);
        // Bytes left after the last array are ignored, so a payload longer than needed still
        // parses.
        return v;
    }
}

/// <summary>
/// Fixed 9-byte payload: segment as one byte, then time as an 8-byte double. Read needs no length
/// checks because every field has a fixed size, and a short buffer throws EndOfStreamException.
/// </summary>
public struct Arrival : INetEvent
{
    public const byte Code = NetCodes.Arrival;
    public const bool Reliable = true;
    public const string Receivers = "MasterClient";
    public byte segment;
    public double time;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(segment);
        w.Write(time);
        w.Flush();
        return ms.ToArray();
    }
    public static Arrival Read(byte[] data)
    {
        var v = new Arrival();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.segment = r.ReadByte();
        v.time = r.ReadDouble();
        return v;
    }
}

/// <summary>
/// The only field is a length-prefixed string: BinaryWriter emits a 7-bit encoded byte count and
/// then UTF-8 bytes, so "abc" takes 4 bytes.
/// </summary>
public struct StateRequest : INetEvent
{
    public const byte Code = NetCodes.StateRequest;
    public const bool Reliable = true;
    public const string Receivers = "MasterClient";
    public string modVersion;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        // A null modVersion goes out as the empty string, a single zero byte, so Read returns ""
        // rather than null.
        w.Write(modVersion ?? "");
        w.Flush();
        return ms.ToArray();
    }
    public static StateRequest Read(byte[] data)
    {
        var v = new StateRequest();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.modVersion = r.ReadString();
        return v;
    }
}

/// <summary>
/// Layout is sessionId, actor, card count, card bytes, reason; with three cards that is 4+4+4+3+1 =
/// 16 bytes.
/// </summary>
public struct CardsGranted : INetEvent
{
    public const byte Code = NetCodes.CardsGranted;
    public const bool Reliable = true;
    public const string Receivers = "All";
    public int sessionId, actor;
    public byte[] cards;
    public byte reason;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(sessionId);
        w.Write(actor);
        w.Write(cards == null ? 0 : cards.Length);
        if (cards != null) w.Write(cards);
        w.Write(reason);
        w.Flush();
        return ms.ToArray();
    }
    public static CardsGranted Read(byte[] data)
    {
        var v = new CardsGranted();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.sessionId = r.ReadInt32();
        v.actor = r.ReadInt32();
        int n = r.ReadInt32();
        // The bound counts every remaining byte, including the trailing reason byte; a count that
        // consumes that byte passes here, and ReadByte then throws EndOfStreamException.
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.cards: bad length " + n);
        v.cards = r.ReadBytes(n);
        v.reason = r.ReadByte();
        return v;
    }
}

/// <summary>
/// Payload is the single 4-byte sessionId.
/// </summary>
public struct SessionEnd : INetEvent
{
    public const byte Code = NetCodes.SessionEnd;
    public const bool Reliable = true;
    public const string Receivers = "All";
    public int sessionId;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(sessionId);
        w.Flush();
        return ms.ToArray();
    }
    public static SessionEnd Read(byte[] data)
    {
        var v = new SessionEnd();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.sessionId = r.ReadInt32();
        return v;
    }
}

/// <summary>
/// Five bytes: actor as Int32, then cardId as one byte, so card ids range from 0 to 255.
/// </summary>
public struct CardSacrificed : INetEvent
{
    public const byte Code = NetCodes.CardSacrificed;
    public const bool Reliable = true;
    public const string Receivers = "All";
    public int actor;
    public byte cardId;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(actor);
        w.Write(cardId);
        w.Flush();
        return ms.ToArray();
    }
    public static CardSacrificed Read(byte[] data)
    {
        var v = new CardSacrificed();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.actor = r.ReadInt32();
        v.cardId = r.ReadByte();
        return v;
    }
}

/// <summary>
/// Payload is the single 4-byte actor.
/// </summary>
public struct SkipNextPick : INetEvent
{
    public const byte Code = NetCodes.SkipNextPick;
    public const bool Reliable = true;
    public const string Receivers = "All";
    public int actor;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(actor);
        w.Flush();
        return ms.ToArray();
    }
    public static SkipNextPick Read(byte[] data)
    {
        var v = new SkipNextPick();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.actor = r.ReadInt32();
        return v;
    }
}

/// <summary>
/// Twelve bytes: three Int32 values in the order ownerActor, biome, incapEvent.
/// </summary>
public struct ReviveRequest : INetEvent
{
    public const byte Code = NetCodes.ReviveRequest;
    public const bool Reliable = true;
    public const string Receivers = "MasterClient";
    public int ownerActor, biome, incapEvent;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(ownerActor);
        w.Write(biome);
        w.Write(incapEvent);
        w.Flush();
        return ms.ToArray();
    }
    public static ReviveRequest Read(byte[] data)
    {
        var v = new ReviveRequest();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.ownerActor = r.ReadInt32();
        v.biome = r.ReadInt32();
        v.incapEvent = r.ReadInt32();
        return v;
    }
}

/// <summary>
/// Eight bytes, with ownerActor and incapEvent in the same relative order as ReviveRequest, without
/// biome.
/// </summary>
public struct ReviveGranted : INetEvent
{
    public const byte Code = NetCodes.ReviveGranted;
    public const bool Reliable = true;
    public const string Receivers = "target";
    public int ownerActor, incapEvent;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(ownerActor);
        w.Write(incapEvent);
        w.Flush();
        return ms.ToArray();
    }
    public static ReviveGranted Read(byte[] data)
    {
        var v = new ReviveGranted();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.ownerActor = r.ReadInt32();
        v.incapEvent = r.ReadInt32();
        return v;
    }
}

/// <summary>
/// amount goes out as a 4-byte IEEE single and is read back bit for bit, so values such as NaN or
/// infinity pass through unchanged.
/// </summary>
public struct InjuryShare : INetEvent
{
    public const byte Code = NetCodes.InjuryShare;
    public const bool Reliable = true;
    public const string Receivers = "target";
    public float amount;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(amount);
        w.Flush();
        return ms.ToArray();
    }
    public static InjuryShare Read(byte[] data)
    {
        var v = new InjuryShare();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.amount = r.ReadSingle();
        return v;
    }
}

/// <summary>
/// Five bytes: the 4-byte float amount, then the reason byte.
/// </summary>
public struct BonusStamina : INetEvent
{
    public const byte Code = NetCodes.BonusStamina;
    public const bool Reliable = true;
    public const string Receivers = "target";
    public float amount;
    public byte reason;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(amount);
        w.Write(reason);
        w.Flush();
        return ms.ToArray();
    }
    public static BonusStamina Read(byte[] data)
    {
        var v = new BonusStamina();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.amount = r.ReadSingle();
        v.reason = r.ReadByte();
        return v;
    }
}

/// <summary>
/// Two one-byte fields, item then segment, each limited to 0 through 255.
/// </summary>
public struct SpawnItem : INetEvent
{
    public const byte Code = NetCodes.SpawnItem;
    public const bool Reliable = true;
    public const string Receivers = "MasterClient";
    public byte item, segment;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(item);
        w.Write(segment);
        w.Flush();
        return ms.ToArray();
    }
    public static SpawnItem Read(byte[] data)
    {
        var v = new SpawnItem();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.item = r.ReadByte();
        v.segment = r.ReadByte();
        return v;
    }
}

/// <summary>
/// Payload is the single 4-byte victimActor.
/// </summary>
public struct RevivedBy : INetEvent
{
    public const byte Code = NetCodes.RevivedBy;
    public const bool Reliable = true;
    public const string Receivers = "target";
    public int victimActor;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(victimActor);
        w.Flush();
        return ms.ToArray();
    }
    public static RevivedBy Read(byte[] data)
    {
        var v = new RevivedBy();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.victimActor = r.ReadInt32();
        return v;
    }
}

/// <summary>
/// Five bytes: sessionId as Int32, then the one-byte cardId.
/// </summary>
public struct PickRequest : INetEvent
{
    public const byte Code = NetCodes.PickRequest;
    public const bool Reliable = true;
    public const string Receivers = "MasterClient";
    public int sessionId;
    public byte cardId;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(sessionId);
        w.Write(cardId);
        w.Flush();
        return ms.ToArray();
    }
    public static PickRequest Read(byte[] data)
    {
        var v = new PickRequest();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.sessionId = r.ReadInt32();
        v.cardId = r.ReadByte();
        return v;
    }
}

/// <summary>
/// Eight bytes: sessionId, then actor, both Int32.
/// </summary>
public struct PickSkipped : INetEvent
{
    public const byte Code = NetCodes.PickSkipped;
    public const bool Reliable = true;
    public const string Receivers = "All";
    public int sessionId, actor;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(sessionId);
        w.Write(actor);
        w.Flush();
        return ms.ToArray();
    }
    public static PickSkipped Read(byte[] data)
    {
        var v = new PickSkipped();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.sessionId = r.ReadInt32();
        v.actor = r.ReadInt32();
        return v;
    }
}

/// <summary>
/// Six bytes: actor as Int32, then slot and variant as one byte each.
/// </summary>
public struct CardPenalty : INetEvent
{
    public const byte Code = NetCodes.CardPenalty;
    public const bool Reliable = true;
    public const string Receivers = "All";
    public int actor;
    public byte slot, variant;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(actor);
        w.Write(slot);
        w.Write(variant);
        w.Flush();
        return ms.ToArray();
    }
    public static CardPenalty Read(byte[] data)
    {
        var v = new CardPenalty();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.actor = r.ReadInt32();
        v.slot = r.ReadByte();
        v.variant = r.ReadByte();
        return v;
    }
}

/// <summary>
/// flag is a full byte rather than a bool, so any value from 0 to 255 survives the round trip.
/// </summary>
public struct CardRewardUsed : INetEvent
{
    public const byte Code = NetCodes.CardRewardUsed;
    public const bool Reliable = true;
    public const string Receivers = "All";
    public int actor;
    public byte flag;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(actor);
        w.Write(flag);
        w.Flush();
        return ms.ToArray();
    }
    public static CardRewardUsed Read(byte[] data)
    {
        var v = new CardRewardUsed();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        v.actor = r.ReadInt32();
        v.flag = r.ReadByte();
        return v;
    }
}

/// <summary>
/// Layout is five arrays in declaration order: two byte arrays, a string array, a byte array and a
/// string array, each preceded by its 4-byte count. Read checks each count on its own and does not
/// compare lengths across arrays.
/// </summary>
public struct SessionMirror : INetEvent
{
    public const byte Code = NetCodes.SessionMirror;
    public const bool Reliable = true;
    public const string Receivers = "All after each session start; target when answering a late joiner's Hello or StateRequest";
    public byte[] segments;
    public byte[] dealtCounts;
    public string[] dealtIds;
    public byte[] deadCounts;
    public string[] deadIds;
    public byte EventCode => Code;
    public byte[] Write()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(segments == null ? 0 : segments.Length);
        if (segments != null) w.Write(segments);
        w.Write(dealtCounts == null ? 0 : dealtCounts.Length);
        if (dealtCounts != null) w.Write(dealtCounts);
        w.Write(dealtIds == null ? 0 : dealtIds.Length);
        // Null elements are written as "", so Read returns empty strings in their place.
        if (dealtIds != null) foreach (var s in dealtIds) w.Write(s ?? "");
        w.Write(deadCounts == null ? 0 : deadCounts.Length);
        if (deadCounts != null) w.Write(deadCounts);
        w.Write(deadIds == null ? 0 : deadIds.Length);
        if (deadIds != null) foreach (var s in deadIds) w.Write(s ?? "");
        w.Flush();
        return ms.ToArray();
    }
    public static SessionMirror Read(byte[] data)
    {
        var v = new SessionMirror();
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        int n = r.ReadInt32();
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.segments: bad length " + n);
        v.segments = r.ReadBytes(n);
        n = r.ReadInt32();
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.dealtCounts: bad length " + n);
        v.dealtCounts = r.ReadBytes(n);
        n = r.ReadInt32();
        // Every string costs at least its 1-byte length prefix, so a count above the remaining
        // bytes cannot be valid; a count of 1,000,000 in a 50-byte payload is rejected before the
        // array is allocated.
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.dealtIds: bad length " + n);
        v.dealtIds = new string[n];
        // ReadString throws EndOfStreamException if a string's prefix claims more bytes than
        // remain.
        for (int i = 0; i < n; i++) v.dealtIds[i] = r.ReadString();
        n = r.ReadInt32();
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.deadCounts: bad length " + n);
        v.deadCounts = r.ReadBytes(n);
        n = r.ReadInt32();
        if (n < 0 || n > ms.Length - ms.Position) throw new InvalidDataException("v.deadIds: bad length " + n);
        v.deadIds = new string[n];
        for (int i = 0; i < n; i++) v.deadIds[i] = r.ReadString();
        return v;
    }
}
