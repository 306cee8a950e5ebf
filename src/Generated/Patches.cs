/*
 * Attaches Harmony prefixes, postfixes and one finalizer to the game's methods. Each patch is a
 * one-line forwarder to a static Hooks method, so the effect logic lives in Hooks, and these
 * classes only choose targets and pass data through. Harmony finds each target from the class
 * attribute: the type, the method name and, where given, the parameter types that pick one
 * overload. Data moves through injected parameters. A ref argument changes what the game's method
 * receives, __result reads or replaces its return value, and __state carries one value from a
 * prefix to the postfix or finalizer of the same call. Prefixes that return bool let Hooks skip
 * the game's method.
 */
using HarmonyLib;
using UnityEngine;

namespace CampfireCards.Generated
{
    // ==================================================================
    // The Harmony patches on the game's code. Each one changes a method
    // in the game without replacing the file it lives in.
    //
    // Patched methods:
    //   RunManager.StartRun (postfix)     - start of a run
    //   Campfire.Light_Rpc (pre + post + finalizer) - campfire lit
    //   CharacterAfflictions.AddStatus /SubtractStatus - status build-up
    //   CharacterAfflictions.AddPetrify   - petrify build-up
    //   CharacterMovement.CheckFallDamage - fall injury
    //   CharacterClimbing.CheckFallDamage - climbing fall injury
    //   CharacterClimbing.Update          - wall-climb stamina cost
    //   CharacterClimbing.RPCA_ClimbJump  - wall-climb jump stamina cost
    //   CharacterClimbing.StartClimbRpc   - climb start
    //   CharacterRopeHandling.Update / CharacterVineClimbing.Update+GrabVineRpc
    //   Character.UseStamina / UpdateVariablesFixed / AddStamina /
    //   CanRegenStamina / GetMaxStamina + StaminaBar.Update (frame display)
    //   Character.AddExtraStamina         - yellow-stamina received
    //   CharacterClimbing.TryToStartWallClimb - wall grab reach
    //   CharacterGrabbing.Reach (pre+post) - helping-hand reach
    //   CharacterClimbing.Climbing (pre+post) - wall slide force
    //   CharacterClimbing.GetRequestedPostition (pre+post) - slip force
    //   CharacterAfflictions.UpdateWeight (pre+post) - item weight + backpack
    //   GlobalEvents.TriggerCharacterJumped + CharacterMovement.GetGravityForce
    //   Character.RPCA_PassOut / RPCA_Die / RPCA_UnPassOut - pass-out/death/revive
    //   Character.GetFedItemRPC         - fed item
    //   RespawnChest.Interact_CastFinished - statue revival
    //   KillPlane.OnCollisionStay (pre) - kill plane contact
    //   Action_RestoreHunger.RunAction (pre+post) - food hunger received
    //   Action_ModifyStatus.RunAction   - food item statuses
    //   Action_ClearAllStatus.RunAction - status clearing
    //   Action_ApplyAffliction.RunAction - applied afflictions
    //   Action_HealingGem.RunAction     - healing gem
    //   Item.ConsumeDelayed             - item consumption
    //   Action_ReduceUses.RunAction     - item uses
    // ==================================================================

    // StaminaBar.Update (postfix, every frame).
    [HarmonyPatch(typeof(StaminaBar), nameof(StaminaBar.Update))]
    static class Patch_staminaBarFrame
    {
        /// <summary>
        /// Runs after the game's own bar update in each frame, so any change Hooks makes to the bar
        /// comes after the game's for that frame.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(StaminaBar __instance) => Hooks.OnStaminaBarUpdate(__instance);
    }

    [HarmonyPatch(typeof(RunManager), nameof(RunManager.StartRun))]
    static class Patch_runStart
    {
        /// <summary>
        /// The postfix has no parameters, so Harmony injects nothing and Hooks only learns that
        /// StartRun has finished.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix() => Hooks.OnRunStarted();
    }

    // Campfire lit:
    [HarmonyPatch(typeof(Campfire), "Light_Rpc", typeof(bool), typeof(float))]
    static class Patch_campfireLit
    {
        /// <summary>
        /// Light_Rpc is named by a string, so if the game method is renamed the compiler does not
        /// notice, and Harmony fails to find it when patching. The out FireState is assigned before
        /// the game's method runs and goes unchanged to both the postfix and the finalizer.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(Campfire __instance, bool updateSegment, out Campfire.FireState __state)
            => Hooks.OnCampfireLitPrefix(__instance, updateSegment, out __state);
        /// <summary>
        /// updateSegment and burningFor are injected by name and must match the game method's
        /// parameter names. If Light_Rpc throws, this postfix does not run, but the finalizer below
        /// still does, with the same state.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(Campfire __instance, bool updateSegment, float burningFor, Campfire.FireState __state)
            => Hooks.OnCampfireLit(__instance, updateSegment, burningFor, __state);
        /// <summary>
        /// Runs whether or not Light_Rpc threw, with __exception null on success. Harmony rethrows
        /// any non-null exception this returns and suppresses the failure when it returns null, so
        /// Hooks decides whether an error while lighting reaches the caller.
        /// </summary>
        [HarmonyFinalizer]
        static System.Exception Finalizer(System.Exception __exception, Campfire __instance, bool updateSegment,
            float burningFor, Campfire.FireState __state)
            => Hooks.OnCampfireLitFinalizer(__exception, __instance, updateSegment, burningFor, __state);
    }

    // Item weight + backpack:
    [HarmonyPatch(typeof(CharacterAfflictions), nameof(CharacterAfflictions.UpdateWeight))]
    static class Patch_updateWeight
    {
        /// <summary>
        /// The float the prefix stores before UpdateWeight runs reaches the postfix for the same
        /// call, so Hooks holds one value from before the game's weight update and can read the
        /// component again after it.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterAfflictions __instance, out float __state)
            => Hooks.OnUpdateWeightPrefix(__instance, out __state);
        [HarmonyPostfix]
        static void Postfix(CharacterAfflictions __instance, float __state)
            => Hooks.OnUpdateWeight(__instance, __state);
    }

    // Jumps:
    //   GlobalEvents.TriggerCharacterJumped (postfix)
    [HarmonyPatch(typeof(GlobalEvents), nameof(GlobalEvents.TriggerCharacterJumped),
        typeof(Character), typeof(bool))]
    static class Patch_jumped
    {
        /// <summary>
        /// The overload taking a Character and a bool is chosen explicitly. character and
        /// doubleJump are matched by name to that method's parameters, and with no __instance
        /// injected, Hooks learns who jumped only from character.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(Character character, bool doubleJump)
            => Hooks.OnCharacterJumped(character, doubleJump);
    }

    // Jump height:
    [HarmonyPatch(typeof(CharacterMovement), nameof(CharacterMovement.GetGravityForce))]
    static class Patch_jumpGravity
    {
        /// <summary>
        /// Whatever vector Hooks leaves in __result is the gravity force every caller of
        /// GetGravityForce receives. The game's own answer is already in __result when Hooks runs.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(CharacterMovement __instance, ref Vector3 __result)
            => Hooks.OnJumpGravity(__instance, ref __result);
    }

    // Pass-out / death / revive:
    //   Character.RPCA_PassOut postfix
    //   Character.RPCA_UnPassOut postfix
    //   Character.RPCA_Die prefix + postfix
    [HarmonyPatch(typeof(Character), "RPCA_PassOut")]
    static class Patch_passOut
    {
        /// <summary>
        /// RPCA_PassOut is named by a string, and only the character is injected, not any arguments
        /// of the call.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(Character __instance) => Hooks.OnPassedOut(__instance);
    }
    /// <summary>
    /// The prefix sets a bool before RPCA_Die runs, and Harmony hands that same bool to the postfix
    /// after it. The value belongs to this one call, so deaths of different characters cannot mix
    /// their flags.
    /// </summary>
    [HarmonyPatch(typeof(Character), "RPCA_Die")]
    static class Patch_died
    {
        [HarmonyPrefix]
        static void Prefix(Character __instance, out bool __state)
            => Hooks.OnDiedPrefix(__instance, out __state);
        [HarmonyPostfix]
        static void Postfix(Character __instance, bool __state)
            => Hooks.OnDied(__instance, __state);
    }
    [HarmonyPatch(typeof(Character), "RPCA_UnPassOut")]
    static class Patch_unPassOut
    {
        [HarmonyPostfix]
        static void Postfix(Character __instance) => Hooks.OnUnPassedOut(__instance);
    }

    // Fed item:
    [HarmonyPatch(typeof(Character), nameof(Character.GetFedItemRPC), typeof(int))]
    static class Patch_fedItem
    {
        /// <summary>
        /// When Hooks returns false, GetFedItemRPC is skipped and none of the game's handling of
        /// the fed item happens. itemPhotonID must keep the game method's parameter name for
        /// injection to work.
        /// </summary>
        [HarmonyPrefix]
        static bool Prefix(Character __instance, int itemPhotonID)
            => Hooks.OnFedItemPrefix(__instance, itemPhotonID);
    }

    // Statue revival:
    [HarmonyPatch(typeof(RespawnChest), "Interact_CastFinished", typeof(Character))]
    static class Patch_statueRevive
    {
        /// <summary>
        /// Runs before Interact_CastFinished with only the interacting character injected, so Hooks
        /// acts on state as it was before the chest's own handling.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(Character interactor) => Hooks.OnRespawnChestUsedPrefix(interactor);
    }

    // Kill plane contact:
    [HarmonyPatch(typeof(Peak.KillPlane), "OnCollisionStay", typeof(Collision))]
    static class Patch_killPlane
    {
        /// <summary>
        /// Returning false skips the game's OnCollisionStay for this contact. Unity calls
        /// OnCollisionStay at each physics step while the contact lasts, so Hooks makes that choice
        /// again at every step.
        /// </summary>
        [HarmonyPrefix]
        static bool Prefix(Collision other) => Hooks.OnKillPlanePrefix(other);
    }

    // Food hunger received:
    [HarmonyPatch(typeof(Action_RestoreHunger), "RunAction")]
    static class Patch_restoreHunger
    {
        /// <summary>
        /// The prefix's float brackets RunAction, and the postfix receives it after the game's
        /// hunger restoration for the same action has run.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(Action_RestoreHunger __instance, out float __state)
            => Hooks.OnRestoreHungerPrefix(__instance, out __state);
        [HarmonyPostfix]
        static void Postfix(Action_RestoreHunger __instance, float __state)
            => Hooks.OnRestoreHunger(__instance, __state);
    }

    // Food item statuses:
    [HarmonyPatch(typeof(Action_ModifyStatus), "RunAction")]
    static class Patch_modifyStatus
    {
        [HarmonyPrefix]
        static void Prefix(Action_ModifyStatus __instance, out float __state)
            => Hooks.OnModifyStatusActionPrefix(__instance, out __state);
        [HarmonyPostfix]
        static void Postfix(Action_ModifyStatus __instance, float __state)
            => Hooks.OnModifyStatusAction(__instance, __state);
    }

    // Status clearing:
    [HarmonyPatch(typeof(Action_ClearAllStatus), "RunAction")]
    static class Patch_clearAllStatus
    {
        /// <summary>
        /// This patch has only a prefix, so Hooks runs before the statuses are cleared and never
        /// sees the result.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(Action_ClearAllStatus __instance)
            => Hooks.OnClearAllStatusActionPrefix(__instance);
    }

    // Applied afflictions:
    [HarmonyPatch(typeof(Action_ApplyAffliction), "RunAction")]
    static class Patch_applyAffliction
    {
        /// <summary>
        /// A void prefix alone, so Hooks can read or change the action before it runs but cannot
        /// stop it.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(Action_ApplyAffliction __instance)
            => Hooks.OnApplyAfflictionActionPrefix(__instance);
    }

    // Healing gem:
    [HarmonyPatch(typeof(Peak.Action_HealingGem), "RunAction")]
    static class Patch_healingGem
    {
        /// <summary>
        /// The state is a float array, so the prefix can hand more than one number to the postfix
        /// for the same gem use.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(Peak.Action_HealingGem __instance, out float[] __state)
            => Hooks.OnHealingGemActionPrefix(__instance, out __state);
        [HarmonyPostfix]
        static void Postfix(Peak.Action_HealingGem __instance, float[] __state)
            => Hooks.OnHealingGemAction(__instance, __state);
    }

    // Item consumption:
    [HarmonyPatch(typeof(Item), nameof(Item.ConsumeDelayed), typeof(bool))]
    static class Patch_consumeDelayed
    {
        /// <summary>
        /// ConsumeDelayed returns an IEnumerator. If Hooks returns false, the game's method is
        /// skipped and the enumerator left in __result is what the caller gets, so Hooks has to set
        /// it in that case.
        /// </summary>
        [HarmonyPrefix]
        static bool Prefix(Item __instance, bool ignoreActions, ref System.Collections.IEnumerator __result)
            => Hooks.OnConsumeDelayedPrefix(__instance, ignoreActions, ref __result);
    }

    // Item uses:
    [HarmonyPatch(typeof(Action_ReduceUses), "RunAction")]
    static class Patch_reduceUses
    {
        /// <summary>
        /// Returning false skips RunAction, so the game's own use reduction for that action does
        /// not happen.
        /// </summary>
        [HarmonyPrefix]
        static bool Prefix(Action_ReduceUses __instance)
            => Hooks.OnReduceUsesPrefix(__instance);
    }

    // Fall injury:
    [HarmonyPatch(typeof(CharacterMovement), nameof(CharacterMovement.CheckFallDamage))]
    static class Patch_fallDamage
    {
        /// <summary>
        /// The prefix and postfix sit directly around CheckFallDamage with no __state between them,
        /// so anything the two hooks share must be kept inside Hooks.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterMovement __instance) => Hooks.OnFallDamagePrefix(__instance);
        [HarmonyPostfix]
        static void Postfix(CharacterMovement __instance) => Hooks.OnFallDamage(__instance);
    }
    [HarmonyPatch(typeof(CharacterClimbing), nameof(CharacterClimbing.CheckFallDamage),
        typeof(RaycastHit))]
    static class Patch_climbFallDamage
    {
        /// <summary>
        /// typeof(RaycastHit) in the attribute picks the climbing overload. The hit itself is not
        /// injected, so Hooks sees only the climbing component.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterClimbing __instance) => Hooks.OnClimbFallDamagePrefix(__instance);
        [HarmonyPostfix]
        static void Postfix(CharacterClimbing __instance) => Hooks.OnClimbFallDamage(__instance);
    }

    // Wall-climb stamina cost:
    [HarmonyPatch(typeof(CharacterClimbing), nameof(CharacterClimbing.Update))]
    static class Patch_wallClimbCost
    {
        /// <summary>
        /// Wraps every CharacterClimbing.Update call. The same two hooks also wrap RPCA_ClimbJump
        /// below, so their work covers climb jumps as well as each climbing frame.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterClimbing __instance) => Hooks.OnWallClimbContextPrefix(__instance);
        [HarmonyPostfix]
        static void Postfix(CharacterClimbing __instance) => Hooks.OnWallClimbContext(__instance);
    }

    // Wall-climb jump cost:
    [HarmonyPatch(typeof(CharacterClimbing), "RPCA_ClimbJump")]
    static class Patch_climbJumpCost
    {
        /// <summary>
        /// RPCA_ClimbJump is found by its string name and reuses the Update hooks. Those hooks get
        /// the CharacterClimbing instance but cannot tell which of the two methods they are
        /// wrapping.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterClimbing __instance) => Hooks.OnWallClimbContextPrefix(__instance);
        [HarmonyPostfix]
        static void Postfix(CharacterClimbing __instance) => Hooks.OnWallClimbContext(__instance);
    }

    // Climb start:
    [HarmonyPatch(typeof(CharacterClimbing), nameof(CharacterClimbing.StartClimbRpc),
        typeof(Vector3), typeof(Vector3))]
    static class Patch_startClimb
    {
        /// <summary>
        /// Wraps StartClimbRpc(Vector3, Vector3). Neither vector is injected.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterClimbing __instance) => Hooks.OnStartClimbPrefix(__instance);
        [HarmonyPostfix]
        static void Postfix(CharacterClimbing __instance) => Hooks.OnStartClimb(__instance);
    }

    // Rope climb cost:
    [HarmonyPatch(typeof(CharacterRopeHandling), nameof(CharacterRopeHandling.Update))]
    static class Patch_ropeClimbCost
    {
        /// <summary>
        /// Rope, wall and vine climbing each get their own hook pair, so a change to the climbing
        /// cost logic may need to reach all three.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterRopeHandling __instance) => Hooks.OnRopeClimbContextPrefix(__instance);
        [HarmonyPostfix]
        static void Postfix(CharacterRopeHandling __instance) => Hooks.OnRopeClimbContext(__instance);
    }

    // Vine climb cost, on both Update and GrabVineRpc.
    [HarmonyPatch(typeof(CharacterVineClimbing), nameof(CharacterVineClimbing.Update))]
    static class Patch_vineClimbCost
    {
        [HarmonyPrefix]
        static void Prefix(CharacterVineClimbing __instance) => Hooks.OnVineClimbContextPrefix(__instance);
        [HarmonyPostfix]
        static void Postfix(CharacterVineClimbing __instance) => Hooks.OnVineClimbContext(__instance);
    }
    [HarmonyPatch(typeof(CharacterVineClimbing), nameof(CharacterVineClimbing.GrabVineRpc),
        typeof(Photon.Pun.PhotonView), typeof(int))]
    static class Patch_vineGrabCost
    {
        /// <summary>
        /// Like the wall-climb jump, GrabVineRpc reuses the vine Update hooks. The typeof list
        /// picks the overload that takes a PhotonView and an int.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterVineClimbing __instance) => Hooks.OnVineClimbContextPrefix(__instance);
        [HarmonyPostfix]
        static void Postfix(CharacterVineClimbing __instance) => Hooks.OnVineClimbContext(__instance);
    }

    // Every stamina use:
    [HarmonyPatch(typeof(Character), nameof(Character.UseStamina), typeof(float), typeof(bool), typeof(bool))]
    static class Patch_useStamina
    {
        /// <summary>
        /// Because usage is ref, the value Hooks writes is what UseStamina receives: writing 0.5
        /// into a usage of 1 halves the amount passed in. If Hooks returns false, UseStamina is
        /// skipped and its bool result comes from __result as Hooks set it.
        /// </summary>
        [HarmonyPrefix]
        static bool Prefix(Character __instance, ref float usage, ref bool __result)
            => Hooks.OnUseStaminaPrefix(__instance, ref usage, ref __result);
    }

    // Per-fixed-update regen and sprint context:
    [HarmonyPatch(typeof(Character), nameof(Character.UpdateVariablesFixed))]
    static class Patch_regenContext
    {
        /// <summary>
        /// Wraps each UpdateVariablesFixed call with only the character injected, before and after
        /// the game's per-step update.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(Character __instance) => Hooks.OnRegenContextPrefix(__instance);
        [HarmonyPostfix]
        static void Postfix(Character __instance) => Hooks.OnRegenContext(__instance);
    }

    // Stamina added:
    [HarmonyPatch(typeof(Character), nameof(Character.AddStamina), typeof(float))]
    static class Patch_addStamina
    {
        /// <summary>
        /// add is ref, so AddStamina adds whatever Hooks leaves in it; scaling 10 by 1.5 passes 15.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(Character __instance, ref float add)
            => Hooks.OnAddStaminaPrefix(__instance, ref add);
    }

    // Stamina regen condition:
    [HarmonyPatch(typeof(Character), nameof(Character.CanRegenStamina))]
    static class Patch_canRegen
    {
        /// <summary>
        /// Runs after the game has decided, and the bool Hooks leaves in __result is what every
        /// caller of CanRegenStamina sees.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(Character __instance, ref bool __result)
            => Hooks.OnCanRegenStamina(__instance, ref __result);
    }

    // Max stamina:
    [HarmonyPatch(typeof(Character), nameof(Character.GetMaxStamina))]
    static class Patch_maxStamina
    {
        /// <summary>
        /// The game's value arrives in __result first, so Hooks can scale it or add to it, and
        /// every caller of GetMaxStamina gets the result.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(Character __instance, ref float __result)
            => Hooks.OnGetMaxStamina(__instance, ref __result);
    }

    // Received bonus stamina (yellow):
    [HarmonyPatch(typeof(Character), nameof(Character.AddExtraStamina), typeof(float))]
    static class Patch_bonusStamina
    {
        /// <summary>
        /// The same scheme as AddStamina, applied to the float passed to AddExtraStamina.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(Character __instance, ref float add)
            => Hooks.OnAddExtraStaminaPrefix(__instance, ref add);
    }

    // Wall grab reach:
    [HarmonyPatch(typeof(CharacterClimbing), nameof(CharacterClimbing.TryToStartWallClimb),
        typeof(bool), typeof(Vector3), typeof(bool), typeof(float))]
    static class Patch_wallReach
    {
        /// <summary>
        /// raycastDistance is the float argument of the four-parameter overload chosen here.
        /// Changing it before TryToStartWallClimb runs changes the distance that call uses: 1.0
        /// scaled by 1.5 passes 1.5.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterClimbing __instance, ref float raycastDistance)
            => Hooks.OnTryWallClimbPrefix(__instance, ref raycastDistance);
    }

    // Helping-hand reach:
    [HarmonyPatch(typeof(CharacterGrabbing), nameof(CharacterGrabbing.Reach))]
    static class Patch_helpReach
    {
        /// <summary>
        /// Brackets Reach with no __state, so the two hooks see the grabbing component before and
        /// after the call.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterGrabbing __instance) => Hooks.OnReachPrefix(__instance);
        [HarmonyPostfix]
        static void Postfix(CharacterGrabbing __instance) => Hooks.OnReach(__instance);
    }

    // Wall slide force:
    [HarmonyPatch(typeof(CharacterClimbing), nameof(CharacterClimbing.Climbing))]
    static class Patch_wallSlide
    {
        /// <summary>
        /// The float set before Climbing runs reaches the postfix of the same call only. Each call
        /// keeps its own copy, so calls for different characters cannot mix their values.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterClimbing __instance, out float __state)
            => Hooks.OnClimbingSlidePrefix(__instance, out __state);
        [HarmonyPostfix]
        static void Postfix(CharacterClimbing __instance, float __state)
            => Hooks.OnClimbingSlide(__instance, __state);
    }

    // Requested-position slip force:
    [HarmonyPatch(typeof(CharacterClimbing), nameof(CharacterClimbing.GetRequestedPostition))]
    static class Patch_windSlip
    {
        /// <summary>
        /// GetRequestedPostition keeps the game's spelling, since nameof must match the member
        /// exactly, and a corrected spelling here would not compile.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterClimbing __instance, out float __state)
            => Hooks.OnRequestedPositionPrefix(__instance, out __state);
        [HarmonyPostfix]
        static void Postfix(CharacterClimbing __instance, float __state)
            => Hooks.OnRequestedPosition(__instance, __state);
    }

    // Status build-up:
    [HarmonyPatch(typeof(CharacterAfflictions), nameof(CharacterAfflictions.AddStatus),
        typeof(CharacterAfflictions.STATUSTYPE), typeof(float), typeof(bool), typeof(bool),
        typeof(bool), typeof(bool), typeof(bool))]
    static class Patch_addStatus
    {
        /// <summary>
        /// amount is ref, so Hooks can scale the build-up before AddStatus uses it. Returning false
        /// skips AddStatus, and __result then becomes its return value. The postfix still runs in
        /// that case, so __state is how it learns what the prefix did. All seven parameter types
        /// are listed to pick this overload, though only five are injected.
        /// </summary>
        [HarmonyPrefix]
        static bool Prefix(CharacterAfflictions __instance, CharacterAfflictions.STATUSTYPE statusType,
            ref float amount, bool fromRPC, bool ignoreInvincibility, bool ignoreSkeleton,
            ref bool __result, out bool __state)
            => Hooks.OnAddStatusPrefix(__instance, statusType, ref amount, fromRPC,
                ignoreInvincibility, ignoreSkeleton, ref __result, out __state);
        [HarmonyPostfix]
        static void Postfix(CharacterAfflictions __instance, bool __state)
            => Hooks.OnAddStatus(__instance, __state);
    }

    // Status removal:
    [HarmonyPatch(typeof(CharacterAfflictions), nameof(CharacterAfflictions.SubtractStatus),
        typeof(CharacterAfflictions.STATUSTYPE), typeof(float), typeof(bool), typeof(bool))]
    static class Patch_subtractStatus
    {
        /// <summary>
        /// amount is ref, so Hooks can change how much SubtractStatus removes, and
        /// decreasedNaturally is passed along for Hooks to act on.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterAfflictions __instance, CharacterAfflictions.STATUSTYPE statusType,
            ref float amount, bool decreasedNaturally)
            => Hooks.OnSubtractStatusPrefix(__instance, statusType, ref amount, decreasedNaturally);
    }

    // Petrify build-up:
    [HarmonyPatch(typeof(CharacterAfflictions), nameof(CharacterAfflictions.AddPetrify), typeof(int))]
    static class Patch_addPetrify
    {
        /// <summary>
        /// petrify is an int passed by ref, so any scaling must end in a whole number: 3 times 0.5
        /// is 1.5, which has to become 1 or 2.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(CharacterAfflictions __instance, ref int petrify)
            => Hooks.OnAddPetrifyPrefix(__instance, ref petrify);
    }
}
