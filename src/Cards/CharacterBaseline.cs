/*
 * Holds a character's original movement values, its applied climb delta and its last weight key,
 * so ApplyFields always scales from the originals.
 */
using UnityEngine;

namespace CampfireCards.Cards
{
    /// Add-on MonoBehaviour on the character GameObjects: per-actor baselines so the stat
    /// application is idempotent (never compounds across recomputes).
    public class CharacterBaseline : MonoBehaviour
    {
        public bool Captured;
        public float BaseSprintMult;
        public float BaseJump;
        public float BaseSprintStamina;
        public float AppliedClimbDelta;
        public int LastWeightKey = int.MinValue;
    }
}
