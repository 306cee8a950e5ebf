/*
 * Holds the fixed text, sizes and colours of the item-choice window, sharing the report window's
 * backdrop and panel colours; unlike the report and branding screens, it names a sound,
 * cardsAppear, instead of none.
 */
namespace CampfireCards.Generated
{
    // The drafted items window: one button per rolled item until the group picks one.

    public static class Ui_ItemChooser
    {
        public const string Parent = "root";

        public const string Anchor = "center";

        public const string Text = "{title}";

        public const string SoundOn = "cardsAppear";

        public static readonly global::UnityEngine.Vector2 Size = new global::UnityEngine.Vector2(560f, 420f);

        public static readonly global::UnityEngine.Color Backdrop = new global::UnityEngine.Color(0.04f, 0.025f, 0.015f, 0.72f);

        public static readonly global::UnityEngine.Color Panel = new global::UnityEngine.Color(0.045f, 0.03f, 0.02f, 0.88f);

        /// <summary>
        /// The {0} slot takes one string.Format argument that goes ahead of the fixed heading.
        /// </summary>
        public const string Title = "{0}: CHOOSE YOUR ITEM";

        public const float TitleFontSize = 30f;

        public static readonly global::UnityEngine.Color TitleColor = new global::UnityEngine.Color(1f, 1f, 1f, 1f);

        public const float FontSize = 24f;

        public static readonly global::UnityEngine.Color TextColor = new global::UnityEngine.Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// A 460-wide button leaves 50 on each side of the 560 panel; four buttons stack to 4 × 56
        /// + 3 × 12 = 260 of its 420 height.
        /// </summary>
        public const float ButtonWidth = 460f;

        public const float ButtonHeight = 56f;

        public const float ButtonGap = 12f;

        public static readonly global::UnityEngine.Color ButtonColor = new global::UnityEngine.Color(0.06f, 0.036f, 0.024f, 0.75f);

        public const string Hint = "Click an item to spawn it by the fire. Esc: decide at the next campfire.";

        public const float HintFontSize = 16f;

        public static readonly global::UnityEngine.Color HintColor = new global::UnityEngine.Color(0.8f, 0.74f, 0.68f, 1f);
    }
}
