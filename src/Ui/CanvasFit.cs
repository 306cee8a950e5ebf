/*
 * Keeps the CanvasScaler on the same object at UiKit.ScaledReference, checking every frame but
 * writing only when the value differs from the last one applied.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CampfireCards.Ui
{
    /// <summary>
    /// Keeps the canvas scaler's reference resolution on UiKit.ScaledReference, so a
    /// changed UiScale applies while the game runs.
    /// </summary>
    public class CanvasFit : MonoBehaviour
    {
        /// <summary>
        /// Starts at zero, so the first Apply always writes.
        /// </summary>
        Vector2 _applied;

        public void Apply()
        {
            var scaler = GetComponent<CanvasScaler>();
            Vector2 reference = UiKit.ScaledReference;
            if (scaler == null || reference == _applied) return;
            scaler.referenceResolution = reference;
            _applied = reference;
        }

        void Update()
        {
            Apply();
        }
    }
}
