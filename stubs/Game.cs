// Stand-in for the host game's own types (characters, afflictions, items, campfires, menus), not the
// game itself: the members the plug-in calls, with plain state and simple rules so its patches and
// hooks have something real to act on. Methods the plug-in patches are ordinary methods that the
// unoptimised build keeps from being inlined.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class Character : MonoBehaviour
{
    public static Character localCharacter;
    public static Character observedCharacter;
    public static List<Character> AllCharacters = new List<Character>();

    public class CharacterRefs
    {
        public CharacterAfflictions afflictions;
        public CharacterClimbing climbing;
        public CharacterMovement movement;
        public CharacterRopeHandling ropeHandling;
        public CharacterVineClimbing vineClimbing;
        public CharacterGrabbing grabbing;
        public CharacterItems items;
    }
    public class CharacterInput
    {
        public bool pauseWasPressed;
        public Vector2 movementInput;
    }

    public CharacterRefs refs = new CharacterRefs();
    public CharacterData data;
    public CharacterInput input = new CharacterInput();
    public Player player;
    public PhotonView photonView;
    public string characterName;
    public bool warping;
    public bool isBot, isZombie, statusesLocked, isScoutmaster;
    public bool IsLocal => photonView == null || photonView.IsMine;
    public Vector3 Center => transform.position;

    /// <summary>Builds a character with all its parts, as the game's prefab does, and registers it.</summary>
    public static Character Spawn(string name, Photon.Realtime.Player owner)
    {
        var go = new GameObject(name);
        var c = go.AddComponent<Character>();
        c.characterName = name;
        c.photonView = go.AddComponent<PhotonView>();
        c.photonView.Owner = owner;
        c.photonView.ViewID = (owner != null ? owner.ActorNumber : 1) * 1000 + 1;
        c.data = go.AddComponent<CharacterData>();
        c.refs.afflictions = go.AddComponent<CharacterAfflictions>();
        c.refs.climbing = go.AddComponent<CharacterClimbing>();
        c.refs.movement = go.AddComponent<CharacterMovement>();
        c.refs.ropeHandling = go.AddComponent<CharacterRopeHandling>();
        c.refs.vineClimbing = go.AddComponent<CharacterVineClimbing>();
        c.refs.grabbing = go.AddComponent<CharacterGrabbing>();
        c.refs.items = new CharacterItems();
        go.AddComponent<CharacterHeatEmission>();
        c.player = go.AddComponent<Player>();
        foreach (var part in go.GetComponents<CharacterPart>()) part.character = c;
        c.refs.afflictions.character = c;
        AllCharacters.Add(c);
        if (c.IsLocal && localCharacter == null) localCharacter = c;
        PlayerHandler.Register(c);
        return c;
    }

    public float GetMaxStamina() => Mathf.Max(0f, 1f - refs.afflictions.statusSum);
    public bool CanRegenStamina() => !data.dead && !data.passedOut && data.sinceUseStamina > 1f;

    public bool UseStamina(float usage, bool useBonusStamina = true, bool fromClimbing = false)
    {
        if (usage <= 0f) return true;
        data.sinceUseStamina = 0f;
        if (useBonusStamina && data.extraStamina > 0f)
        {
            float fromExtra = Mathf.Min(data.extraStamina, usage);
            data.extraStamina -= fromExtra;
            usage -= fromExtra;
        }
        data.currentStamina = Mathf.Max(0f, data.currentStamina - usage);
        return data.currentStamina > 0f;
    }

    public bool IsStuck() => data.isStuck;
    public void ClampStamina() => data.currentStamina = Mathf.Clamp(data.currentStamina, 0f, GetMaxStamina());
    public void AddStamina(float add) => data.currentStamina = Mathf.Clamp(data.currentStamina + add, 0f, GetMaxStamina());
    public void AddExtraStamina(float add) => data.extraStamina = Mathf.Clamp(data.extraStamina + add, 0f, 1f);

    /// <summary>One physics step: stamina regenerates while the character may regain it.</summary>
    public void UpdateVariablesFixed()
    {
        data.sinceUseStamina += Time.fixedDeltaTime;
        if (CanRegenStamina()) AddStamina(0.2f * Time.fixedDeltaTime);
        if (refs.afflictions.shouldPassOut && !data.passedOut) RPCA_PassOut();
    }

    private void FixedUpdate() => UpdateVariablesFixed();

    public void RPCA_Die(Vector3 itemSpawnPoint)
    {
        data.dead = true;
        data.passedOut = false;
        data.fullyPassedOut = false;
        CheckEndGame();
    }

    public void RPCA_PassOut()
    {
        data.passedOut = true;
        data.fullyPassedOut = true;
        data.deathTimer = 0f;
    }

    public void RPCA_UnPassOut()
    {
        data.passedOut = false;
        data.fullyPassedOut = false;
    }

    public void FinishZombifying() => RPCA_Die(transform.position);

    public void CheckEndGame()
    {
        if (AllCharacters.All(c => c == null || c.data.dead || c.data.fullyPassedOut)) RPCEndGame();
    }

    public void RPCEndGame() => RunManager.runEnded = true;

    public void GetFedItemRPC(int itemPhotonID)
    {
        var view = PhotonView.Find(itemPhotonID);
        var item = view != null ? view.GetComponent<Item>() : null;
        if (item != null) item.Consume(this);
    }

    public static void ApplyPostReviveStatus(CharacterAfflictions afflictions)
    {
        afflictions.ClearAllStatus(false);
        afflictions.SetStatus(CharacterAfflictions.STATUSTYPE.Hunger, 0.3f);
    }

    private bool IsSliding() => data.isGrounded && refs.climbing.playerSlide.sqrMagnitude > 0.01f;
    private void DragTowards(Vector3 target, float force) => transform.position = Vector3.Lerp(transform.position, target, Mathf.Clamp01(force * Time.deltaTime / 100f));
    private void LimitFalling() => data.sinceGrounded = 0f;
    private void UnStick() => data.isStuck = false;
    private void AddForceAtPosition(Vector3 force, Vector3 position, float radius) => data.lastForce = force;
}

public class CharacterData : MonoBehaviour
{
    public bool dead, passedOut, fullyPassedOut, isCrouching;
    public float passedOutOnTheBeach, sinceAddedCold = 10f;
    public Vector3 lookDirection = Vector3.forward, avarageVelocity;
    public ClimbModifierSurface climbMod;
    public Item currentItem;
    public ClimbHandle currentClimbHandle;
    public Character carrier;
    public float currentStamina = 1f, extraStamina, deathTimer, sinceUseStamina = 10f;
    public int extraJumps;
    public float slippy;
    public bool isSkeleton, isClimbing, isRopeClimbing, isVineClimbing, isSprinting, isReaching, isGrounded = true, isJumping, isStuck;
    public bool isClimbingAnything => isClimbing || isRopeClimbing || isVineClimbing;
    public float groundedFor = 1f, sinceGrounded, sinceJump = 10f, sinceGrabFriend = 10f;
    public Character carriedPlayer;
    public Vector3 lastForce;
    private bool isInvincible;
}

public class CharacterItems
{
    public Optionable<byte> currentSelectedSlot;
}

public struct Optionable<T>
{
    public bool IsSome;
    public T Value;
    public static implicit operator Optionable<T>(T value) => new Optionable<T> { IsSome = true, Value = value };
}

public class ClimbModifierSurface : MonoBehaviour
{
    public bool applyStatus;
    public CharacterAfflictions.STATUSTYPE statusType;
}
public class ClimbHandle : MonoBehaviour { }

public static class Ascents
{
    public static int currentAscent;
    public static bool canReviveDead = true;
    public static float etcDamageMultiplier = 1f;
}

public static class CharacterRagdoll
{
    public static bool TryGetCharacterFromCollider(Collider collider, out Character character)
    {
        character = collider != null ? collider.GetComponentInParent<Character>() : null;
        return character != null;
    }
}

/// <summary>The parts of a character each keep a private reference to it, as the game's do.</summary>
public abstract class CharacterPart : MonoBehaviour
{
    public Character character;
}

public class CharacterClimbing : CharacterPart
{
    public Vector3 playerSlide;
    public float climbSpeedMod = 1f;
    public float sinceLastClimbStarted = 10f;

    /// <summary>Hanging on a wall costs stamina every frame.</summary>
    public void Update() { if (character.data.isClimbing) Climbing(); }
    public void Climbing() => character.UseStamina(0.05f * Time.deltaTime, true, true);
    public Vector3 GetRequestedPostition() => character.transform.position + Vector3.up * climbSpeedMod * Time.deltaTime;
    public void CheckFallDamage(RaycastHit hit) => character.refs.movement.ApplyFallDamage(character.refs.movement.fallSpeed);

    public void StartClimbRpc(Vector3 climbPos, Vector3 climbNormal)
    {
        character.data.isClimbing = true;
        sinceLastClimbStarted = 0f;
        character.UseStamina(0.05f, true, true);
    }

    public void TryToStartWallClimb(bool forceAttempt, Vector3 overide, bool botGrab, float raycastDistance = 1f)
    {
        lastReach = raycastDistance;
        if (forceAttempt) StartClimbRpc(character.transform.position, Vector3.back);
    }
    public float lastReach;

    private void RPCA_ClimbJump() => character.UseStamina(0.2f, true, true);
}

public class CharacterRopeHandling : CharacterPart
{
    public float climbSpeedMod = 1f;
    public void Update() { if (character.data.isRopeClimbing) character.UseStamina(0.03f * Time.deltaTime, true, true); }
}

public class CharacterVineClimbing : CharacterPart
{
    public float climbSpeedMod = 1f;
    public void Update() { if (character.data.isVineClimbing) character.UseStamina(0.03f * Time.deltaTime, true, true); }
    public void GrabVineRpc(PhotonView ropeView, int segmentIndex)
    {
        character.data.isVineClimbing = true;
        character.UseStamina(0.05f, true, true);
    }
}

public class CharacterMovement : CharacterPart
{
    public float fallSpeed, sprintMultiplier = 2f, jumpImpulse = 400f, sprintStaminaUsage = 0.1f;
    public Vector3 GetGravityForce() => Vector3.down * 20f;

    public void CheckFallDamage()
    {
        if (fallSpeed > 0f) ApplyFallDamage(fallSpeed);
    }

    internal void ApplyFallDamage(float speed)
    {
        if (speed > 10f) character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Injury, (speed - 10f) * 0.02f);
        fallSpeed = 0f;
    }
}

public class CharacterGrabbing : CharacterPart
{
    public float extendReachDistance = 4f;
    public void Reach() => character.data.isReaching = true;
    public static bool TargetCanBeHelped(Character target, Character helper) => target.data.isClimbingAnything || target.data.passedOut || target.data.isStuck;
}

public class CharacterHeatEmission : CharacterPart
{
    private float counter;
    public float radius = 3f, rate = 1f, heatAmount = 0.02f;
    private void Update()
    {
        counter += Time.deltaTime;
        if (counter < rate) return;
        counter = 0f;
        foreach (var other in Character.AllCharacters)
            if (other != null && other != character && Vector3.Distance(other.transform.position, character.transform.position) < radius)
                other.refs.afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Cold, heatAmount);
    }
}

public class CharacterAfflictions : MonoBehaviour
{
    public enum STATUSTYPE { Injury, Hunger, Cold, Poison, Crab, Curse, Drowsy, Weight, Hot, Thorns, Spores, Web, Sticky, Petrified, GroupEffect }

    public Character character;
    public bool isWebbed, canGetHungry = true;
    public float[] currentStatuses = new float[Enum.GetValues(typeof(STATUSTYPE)).Length];
    private float[] currentIncrementalStatuses = new float[Enum.GetValues(typeof(STATUSTYPE)).Length];
    private float[] currentDecrementalStatuses = new float[Enum.GetValues(typeof(STATUSTYPE)).Length];
    public List<Affliction> afflictionList = new List<Affliction>();
    public int totalExtraJumps;
    public float carriedWeight;
    private bool m_inAirport;

    public float statusSum => currentStatuses.Sum();
    public float GetIncrementalStatus(STATUSTYPE statusType) => currentIncrementalStatuses[(int)statusType];
    public void PushStatuses(Photon.Realtime.Player target) { }
    public bool shouldPassOut => statusSum >= 1f;
    public float GetCurrentStatus(STATUSTYPE statusType) => currentStatuses[(int)statusType];
    public float GetStatusCap(STATUSTYPE type) => type == STATUSTYPE.Curse || type == STATUSTYPE.Weight ? 1f : 1f;

    public bool AddStatus(STATUSTYPE statusType, float amount, bool fromRPC = false, bool playEffects = true,
        bool ignoreInvincibility = false, bool ignoreSkeleton = false, bool reduceByOtherStatuses = true)
    {
        if (amount <= 0f || character.data.dead) return false;
        currentIncrementalStatuses[(int)statusType] += amount;
        SetStatus(statusType, currentStatuses[(int)statusType] + amount);
        return true;
    }

    public void SubtractStatus(STATUSTYPE statusType, float amount, bool fromRPC = false, bool decreasedNaturally = false)
    {
        currentDecrementalStatuses[(int)statusType] += amount;
        SetStatus(statusType, currentStatuses[(int)statusType] - amount);
    }

    /// <summary>The frame's additions and removals are recorded until the frame ends, then cleared.</summary>
    private void LateUpdate()
    {
        Array.Clear(currentIncrementalStatuses, 0, currentIncrementalStatuses.Length);
        Array.Clear(currentDecrementalStatuses, 0, currentDecrementalStatuses.Length);
    }

    public void AdjustStatus(STATUSTYPE statusType, float amount, bool fromRPC = false)
    {
        if (amount > 0f) AddStatus(statusType, amount, fromRPC);
        else SubtractStatus(statusType, -amount, fromRPC);
    }

    public void SetStatus(STATUSTYPE statusType, float amount, bool pushStatus = true)
        => currentStatuses[(int)statusType] = Mathf.Clamp(amount, 0f, GetStatusCap(statusType));

    public void ClearAllStatus(bool excludeCurse = true)
    {
        for (int i = 0; i < currentStatuses.Length; i++)
            if (!excludeCurse || i != (int)STATUSTYPE.Curse) currentStatuses[i] = 0f;
    }

    public void AddPetrify(int petrify) => AddStatus(STATUSTYPE.Petrified, petrify * 0.1f);

    /// <summary>Weight follows what the character carries.</summary>
    public void UpdateWeight() => SetStatus(STATUSTYPE.Weight, carriedWeight);

    public bool HasAfflictionType(Affliction.AfflictionType type, out Affliction affliction)
    {
        affliction = afflictionList.FirstOrDefault(a => a.GetAfflictionType() == type);
        return affliction != null;
    }
    public void AddAffliction(Affliction affliction, bool fromRPC = false) { afflictionList.Add(affliction); affliction.character = character; }
    public void RemoveAffliction(Affliction affliction, bool fromRPC = false, bool triggerEffects = true) => afflictionList.Remove(affliction);
}

namespace Peak.Afflictions
{
    public abstract class Affliction
    {
        public enum AfflictionType { InfiniteStamina, Invincibility, LowGravity, PoisonOverTime, ClearAllStatus, AdjustColdOverTime }
        public Character character;
        public float totalTime;
        protected float bonusTime;
        public float timeElapsed;
        public abstract AfflictionType GetAfflictionType();
    }

    public class Affliction_InfiniteStamina : Affliction
    {
        public float climbDelay;
        public Affliction_InfiniteStamina() { }
        public Affliction_InfiniteStamina(float totalTime) { this.totalTime = totalTime; }
        public override AfflictionType GetAfflictionType() => AfflictionType.InfiniteStamina;
    }
    public class Affliction_Invincibility : Affliction { public override AfflictionType GetAfflictionType() => AfflictionType.Invincibility; }
    public class Affliction_LowGravity : Affliction
    {
        public int lowGravAmount;
        public Affliction_LowGravity(int lowGravAmount, float totalTime) { this.lowGravAmount = lowGravAmount; this.totalTime = totalTime; }
        public override AfflictionType GetAfflictionType() => AfflictionType.LowGravity;
    }
    public class Affliction_AdjustColdOverTime : Affliction { public override AfflictionType GetAfflictionType() => AfflictionType.AdjustColdOverTime; }
    public class Affliction_PoisonOverTime : Affliction
    {
        public float delayBeforeEffect, statusPerSecond;
        public Affliction_PoisonOverTime(float totalTime, float delayBeforeEffect, float statusPerSecond)
        { this.totalTime = totalTime; this.delayBeforeEffect = delayBeforeEffect; this.statusPerSecond = statusPerSecond; }
        public override AfflictionType GetAfflictionType() => AfflictionType.PoisonOverTime;
    }
}

public class Campfire : MonoBehaviour
{
    public enum FireState { Off, Lit, Spent }
    public FireState state;
    public int advanceToSegment;
    public float moraleBoostRadius = 15f;
    public bool Lit => state == FireState.Lit;

    private void Light_Rpc(bool updateSegment, float burningFor)
    {
        state = FireState.Lit;
        if (updateSegment) MapHandler.CurrentSegmentNumber++;
    }
}

public class Item : MonoBehaviour
{
    public static List<Item> ALL_ITEMS = new List<Item>();
    public ushort itemID;
    public string UIData = "";
    public float usingTimePrimary;
    public Character holderCharacter;
    public Character lastHolderCharacter;
    public Character overrideHolderCharacter;
    public Character trueHolderCharacter => holderCharacter;
    public PhotonView photonView;
    public int CarryWeight = 1;
    public ItemInstanceData data;
    public ItemCooking cooking = new ItemCooking();
    public ItemState itemState = ItemState.Ground;
    public Action OnConsumed;
    internal Character feeder;
    public bool TryGetFeeder(out Character feeder) { feeder = this.feeder; return feeder != null; }
    public void SetKinematicNetworked(bool value, Vector3 position, Quaternion rotation) => transform.position = position;

    private void Awake() => ALL_ITEMS.Add(this);
    public string GetItemName(ItemInstanceData data = null) => gameObject.name;

    public IEnumerator ConsumeDelayed(bool ignoreActions = false)
    {
        yield return null;
        if (!ignoreActions) { foreach (var a in GetComponents<ItemActionBase>()) a.RunAction(); OnConsumed?.Invoke(); }
        // The used-up item leaves the world once the network has seen it go, a frame later.
        yield return null;
        Destroy(gameObject);
    }

    internal void Consume(Character who)
    {
        holderCharacter = who;
        foreach (var a in GetComponents<ItemActionBase>()) a.RunAction();
    }
}

public enum ItemState { Ground, Held, InBackpack }
public class ItemCooking { public int timesCookedLocal; public bool canBeCooked = true; }
public class Backpack : Item { }
public class Luggage : MonoBehaviour
{
    public static List<Luggage> ALL_LUGGAGE = new List<Luggage>();
    public bool IsOpen;
    private void Awake() => ALL_LUGGAGE.Add(this);
}
public class StickyItemComponent : MonoBehaviour
{
    public static List<StickyItemComponent> ALL_STUCK_ITEMS = new List<StickyItemComponent>();
    public Character stuckToCharacter;
    public int addWeightToStuckPlayer;
}

public class ItemSlot
{
    public byte itemSlotID;
    public Item prefab;
    public ItemInstanceData data;
    public bool IsEmpty() => prefab == null;
    public string GetPrefabName() => prefab != null ? prefab.name : "";
    public void SetItem(Item item, ItemInstanceData instanceData) { prefab = item; data = instanceData; }
}

public enum DataEntryKey { CookedAmount, BackpackData }
public abstract class DataEntryValue { }
public class IntItemData : DataEntryValue { public int Value; }
public class BackpackData : DataEntryValue { public ItemSlot[] itemSlots = { new ItemSlot(), new ItemSlot(), new ItemSlot(), new ItemSlot() }; }

public class ItemInstanceData
{
    public Guid guid;
    public Dictionary<DataEntryKey, DataEntryValue> data = new Dictionary<DataEntryKey, DataEntryValue>();
    public ItemInstanceData() : this(Guid.NewGuid()) { }
    public ItemInstanceData(Guid guid) { this.guid = guid; }
    public bool TryGetDataEntry<T>(DataEntryKey key, out T value) where T : DataEntryValue
    {
        value = data.TryGetValue(key, out var v) ? v as T : null;
        return value != null;
    }
}

public static class ItemInstanceDataHandler
{
    public static readonly Dictionary<Guid, ItemInstanceData> All = new Dictionary<Guid, ItemInstanceData>();
    public static void AddInstanceData(ItemInstanceData data) => All[data.guid] = data;
}

public class InventorySyncData : Zorro.Core.Serizalization.IBinarySerializable
{
    public ItemSlot[] slots;
    public InventorySyncData(ItemSlot[] itemSlots, BackpackSlot backpack, ItemSlot temp) { slots = itemSlots.Append(backpack).Append(temp).ToArray(); }
    public byte[] Serialize() => slots.Select(s => (byte)(s.IsEmpty() ? 255 : s.prefab.itemID)).ToArray();
}

public abstract class ItemActionBase : MonoBehaviour
{
    protected Item item;
    public Character character => item != null ? item.holderCharacter : null;
    public virtual void RunAction() { }
    private void Awake() => item = GetComponent<Item>();
}

public class Action_RestoreHunger : ItemActionBase
{
    public float restorationAmount = 0.2f;
    public override void RunAction() => character.refs.afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Hunger, restorationAmount);
}

public class Action_ModifyStatus : ItemActionBase
{
    public CharacterAfflictions.STATUSTYPE statusType;
    public float changeAmount;
    public override void RunAction() => character.refs.afflictions.AdjustStatus(statusType, changeAmount);
}

public class Action_ClearAllStatus : ItemActionBase
{
    public bool excludeCurse = true;
    public override void RunAction() => character.refs.afflictions.ClearAllStatus(excludeCurse);
}

public class Action_ApplyAffliction : ItemActionBase
{
    public Affliction affliction;
    public Affliction[] extraAfflictions;
    public override void RunAction()
    {
        character.refs.afflictions.AddAffliction(affliction);
        if (extraAfflictions != null) foreach (var a in extraAfflictions) character.refs.afflictions.AddAffliction(a);
    }
}

public class Action_ReduceUses : ItemActionBase
{
    public int usesLeft = 1;
    public override void RunAction() { if (--usesLeft <= 0) Destroy(item.gameObject); }
}

public class Action_ConsumeAndSpawn : ItemActionBase
{
    public Item itemToSpawn;
    public override void RunAction()
    {
        if (itemToSpawn != null) PhotonNetwork.InstantiateItemRoom(itemToSpawn.name, item.transform.position, Quaternion.identity);
        Destroy(item.gameObject);
    }
}

namespace Peak
{
    public class Action_HealingGem : ItemActionBase
    {
        public float healAmount = 0.25f;
        public override void RunAction()
        {
            foreach (var t in new[] { CharacterAfflictions.STATUSTYPE.Injury, CharacterAfflictions.STATUSTYPE.Poison })
                character.refs.afflictions.SubtractStatus(t, healAmount);
        }
    }

    public class KillPlane : MonoBehaviour
    {
        private void OnCollisionStay(Collision other)
        {
            var c = other.gameObject != null ? other.gameObject.GetComponent<Character>() : null;
            if (c != null && !c.data.dead) c.RPCA_Die(c.transform.position);
        }
    }

    public class StatusFieldBase : MonoBehaviour
    {
        public CharacterAfflictions.STATUSTYPE statusType = CharacterAfflictions.STATUSTYPE.Spores;
        public float statusAmountPerSecond = 0.05f, statusAmountOnEntry, entryCooldown = 1f, delayBeforeStatusOverTime, radius = 5f;
        public bool doNotApplyIfStatusesMaxed = true;
        private float lastEnteredTime;
        private bool inflicting;
        private bool characterInField;

        public bool CharacterInField(Character c) => Vector3.Distance(c.Center, transform.position) <= radius;
        public void TickStatus() => Character.localCharacter.refs.afflictions.AddStatus(statusType, statusAmountPerSecond * Time.deltaTime);
        public void Update()
        {
            var local = Character.localCharacter;
            if (local == null) return;
            bool inField = CharacterInField(local);
            if (inField && !characterInField) lastEnteredTime = Time.time;
            characterInField = inField;
            if (doNotApplyIfStatusesMaxed && local.refs.afflictions.statusSum >= 1f) return;
            inflicting = characterInField;
            if (inflicting && Time.time - lastEnteredTime > delayBeforeStatusOverTime) TickStatus();
        }
    }
}

public class Player : MonoBehaviour
{
    public ItemSlot[] itemSlots = { new ItemSlot(), new ItemSlot(), new ItemSlot() };
    public BackpackSlot backpackSlot = new BackpackSlot();
    public ItemSlot tempFullSlot = new ItemSlot { itemSlotID = 250 };
    public Character character => GetComponent<Character>();
    public PhotonView photonView => GetComponent<PhotonView>();
    public ItemSlot GetItemSlot(byte slotID) => slotID == 250 ? tempFullSlot : slotID == 3 ? backpackSlot : slotID < itemSlots.Length ? itemSlots[slotID] : null;

    public bool HasEmptySlot(ushort itemID) => itemSlots.Any(s => s.IsEmpty());

    public bool AddItem(ushort itemID, ItemInstanceData instanceData, out ItemSlot slot)
    {
        slot = itemSlots.FirstOrDefault(s => s.IsEmpty());
        if (slot == null || !ItemDatabase.TryGetItem(itemID, out Item prefab)) return false;
        slot.prefab = prefab;
        slot.data = instanceData ?? new ItemInstanceData();
        return true;
    }
}

public class BackpackSlot : ItemSlot { public byte backpackType; }

public static class PlayerHandler
{
    static readonly Dictionary<int, Character> _byActor = new Dictionary<int, Character>();
    public static event Action<Character> CharacterRegistered;

    internal static void Register(Character c)
    {
        _byActor[c.photonView.Owner != null ? c.photonView.Owner.ActorNumber : 1] = c;
        CharacterRegistered?.Invoke(c);
    }

    public static bool TryGetCharacter(int actorNumber, out Character character) => _byActor.TryGetValue(actorNumber, out character) && character != null;
}

public class RunManager : MonoBehaviour
{
    public static bool runEnded;
    public void StartRun() => runEnded = false;
}

public static class GlobalEvents
{
    public static event Action<Character, bool> OnCharacterJumped;
    public static void TriggerCharacterJumped(Character character, bool doubleJump) => OnCharacterJumped?.Invoke(character, doubleJump);
}

public class GUIManager : MonoBehaviour
{
    public static GUIManager instance;
    public bool wasPaused, wheelActive;
    public bool windowBlockingInput => MenuWindow.AllActiveWindows.Exists(w => w.blocksPlayerInput);
    public StaminaBar bar;
    public int grasps;
    public void Grasp() => grasps++;
    private void Awake() => instance = this;
    private void UpdatePaused()
    {
        var c = Character.localCharacter;
        if (c != null && c.input.pauseWasPressed) wasPaused = !wasPaused;
    }
    private void Update() => UpdatePaused();
}

/// <summary>Base of the game's menus: Open and Close run the window's state changes.</summary>
public abstract class MenuWindow : MonoBehaviour
{
    public static readonly List<MenuWindow> AllActiveWindows = new List<MenuWindow>();
    public bool isOpen;
    public virtual bool openOnStart => false;
    public virtual bool selectOnOpen => false;
    public virtual Selectable objectToSelectOnOpen => null;
    public virtual bool closeOnPause => true;
    public virtual bool closeOnUICancel => true;
    public virtual bool blocksPlayerInput => true;
    public virtual bool showCursorWhileOpen => true;
    public virtual bool autoHideOnClose => true;
    public virtual GameObject panel => gameObject;

    protected virtual void Start() { if (openOnStart) Open(); }
    protected virtual void Update()
    {
        if (isOpen && closeOnUICancel && UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.Escape].wasPressedThisFrame) Close();
    }

    internal void Open()
    {
        isOpen = true;
        if (panel != null) panel.SetActive(true);
        if (!AllActiveWindows.Contains(this)) AllActiveWindows.Add(this);
        OnOpen();
    }

    internal void Close()
    {
        isOpen = false;
        AllActiveWindows.Remove(this);
        if (autoHideOnClose && panel != null) panel.SetActive(false);
        OnClose();
    }

    protected virtual void OnOpen() { }
    protected virtual void OnClose() { }
}

public class StaminaBar : MonoBehaviour
{
    public RectTransform fullBar, staminaBarOutline, staminaBarOutlineOverflowBar;
    public BarAffliction[] afflictions;
    public int changes;
    public void ChangeBar() => changes++;
    public void Update() { }
}
public class BarAffliction : MonoBehaviour { public RectTransform rtf; }

public static class UIInputHandler
{
    public static UnityEngine.InputSystem.InputAction action_cancel;
    public static void SetSelectedObject(GameObject go) => UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(go);
}
public class MainCamera : MonoBehaviour { public static MainCamera instance; private void Awake() => instance = this; }
public static class Util { public static Vector3 ZeroY(Vector3 v) => new Vector3(v.x, 0f, v.z); }

public class ThornOnMe : MonoBehaviour
{
    public Character character;
    public bool isThorn = true;
    public float popOutTime = 1f, interactTime = 1f;
    public float GetInteractTime(Character interactor) => interactTime;
    private float GetPopOutTime(bool isLocal) => popOutTime;
}

public class Scorpion : MonoBehaviour
{
    public float poison = 0.25f, totalPoisonTime = 5f;
    public Transform mesh => transform;
    private void InflictAttack(Character character) => character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Poison, poison);
}

public class Dynamite : MonoBehaviour
{
    public float fuseTime = 3f;
    private void Update()
    {
        fuseTime -= Time.deltaTime;
        if (fuseTime <= 0f) RPC_Explode();
    }
    private void RPC_Explode()
    {
        var aoe = gameObject.AddComponent<AOE>();
        aoe.Explode();
        Destroy(gameObject);
    }
}

public class AOE : MonoBehaviour
{
    public float range = 5f, statusAmount = 0.5f;
    public CharacterAfflictions.STATUSTYPE statusType = CharacterAfflictions.STATUSTYPE.Injury;
    public void Explode()
    {
        foreach (var c in Character.AllCharacters)
            if (c != null && Vector3.Distance(c.transform.position, transform.position) <= range)
                c.refs.afflictions.AddStatus(statusType, statusAmount);
    }
}

public class RespawnChest : Luggage
{
    private void Interact_CastFinished(Character interactor)
    {
        foreach (var c in Character.AllCharacters)
            if (c != null && c.data.dead) { c.data.dead = false; Character.ApplyPostReviveStatus(c.refs.afflictions); }
    }
}

public class SteamLobbyHandler
{
    public Steamworks.CSteamID LobbySteamId;
    private void OnLobbyCreated(Steamworks.LobbyCreated_t param) => LobbySteamId = new Steamworks.CSteamID(param.m_ulSteamIDLobby);
}

public class FoodEvent { public Item Item; public bool Cooked; public float HungerRemoved, InjuryBefore; }
public class CurativeEvent { public Item Item; public HashSet<CharacterAfflictions.STATUSTYPE> Cured; }

public class ItemDatabase
{
    public Dictionary<ushort, Item> itemLookup = new Dictionary<ushort, Item>();

    /// <summary>Adds an item prefab under the next free id.</summary>
    public static Item Add(string name)
    {
        var db = Zorro.Core.SingletonAsset<ItemDatabase>.Instance;
        var go = new GameObject(name);
        go.SetActive(false);
        var item = go.AddComponent<Item>();
        item.itemID = (ushort)db.itemLookup.Count;
        db.itemLookup[item.itemID] = item;
        return item;
    }

    public static bool TryGetItem(ushort itemID, out Item item) => Zorro.Core.SingletonAsset<ItemDatabase>.Instance.itemLookup.TryGetValue(itemID, out item);
    public static bool TryGetItem(string name, out Item item)
    {
        item = Zorro.Core.SingletonAsset<ItemDatabase>.Instance.itemLookup.Values.FirstOrDefault(i => i.name == name);
        return item != null;
    }
}

public class MapHandler : MonoBehaviour
{
    public static int CurrentSegmentNumber;
    public static Campfire CurrentCampfire;
    public static Transform CurrentBaseCampSpawnPoint;
}

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        /// <summary>
        /// Any nonzero id counts as valid in this stub, unlike Steamworks.NET, whose IsValid also
        /// rejects ids with an invalid account type or universe.
        /// </summary>
        public bool IsValid() => m_SteamID != 0;
    }
    public struct LobbyCreated_t
    {
        public ulong m_ulSteamIDLobby;
    }
}

namespace Zorro.Core
{
    public class SingletonAsset<T> where T : new()
    {
        public static readonly T Instance = new T();
    }
}
namespace Zorro.Core.Serizalization
{
    public interface IBinarySerializable
    {
        byte[] Serialize();
        public static byte[] ToManagedArray<T>(T value) where T : IBinarySerializable => value.Serialize();
    }
}
namespace Zorro.ControllerSupport
{
    public enum InputScheme { KeyboardMouse, Gamepad }
    public static class InputHandler
    {
        public static InputScheme CurrentScheme;
        public static InputScheme GetCurrentUsedInputScheme() => CurrentScheme;
    }
}
