/*
 * Holds the fixed text, sizes and colours of the title strip at the top of the screen: the name, a
 * logo, a tilted badge and a smaller line beneath.
 */
namespace CampfireCards.Generated
{
    // The top-of-screen billboard: name + logo + beta badge, and credit/feedback underneath.

    public static class Ui_Branding
    {
        public const string Parent = "root";

        public const string Anchor = "top center, the strip above the picker title";

        public const string Text = "{branding}";

        public const string SoundOn = "none";

        public const float Top = 6f;

        /// <summary>
        /// The strip is 70 tall: the 44 row holds the 38-size title and the 46 logo, and the small
        /// line starts at 48, leaving 22 for its 15-size text.
        /// </summary>
        public static readonly global::UnityEngine.Vector2 Size = new global::UnityEngine.Vector2(1400f, 70f);

        public const float RowHeight = 44f;

        public const float FontSize = 38f;

        public const string Title = "CAMPFIRE CARDS";

        public static readonly global::UnityEngine.Color Color = new global::UnityEngine.Color(1f, 0.86f, 0.55f, 1f);

        public const float LogoSize = 46f;

        public const float LogoGap = 14f;

        public const string Beta = "BETA";

        public const float BetaW = 74f;

        public const float BetaH = 30f;

        public const float BetaFontSize = 18f;

        public static readonly global::UnityEngine.Color BetaColor = new global::UnityEngine.Color(1f, 0.86f, 0.55f, 1f);

        /// <summary>
        /// The badge pairs the warm fill with near-black text, the same pairing a picked chip uses
        /// in the report window.
        /// </summary>
        public static readonly global::UnityEngine.Color BetaTextColor = new global::UnityEngine.Color(0.07f, 0.045f, 0.03f, 1f);

        public const float BetaTilt = 8f;

        public const float BetaLift = 10f;

        public const float SmallFontSize = 15f;

        public static readonly global::UnityEngine.Color SmallColor = new global::UnityEngine.Color(0.8f, 0.74f, 0.68f, 1f);

        public const float LineY = 48f;

        public const string Credit = "Developed by SelreMex";

        /// <summary>
        /// A middle dot padded by two spaces on each side, for joining the pieces of the small
        /// line.
        /// </summary>
        public const string Separator = "  ·  ";

        /// <summary>
        /// The {0} slot takes one string.Format argument, so this text must be formatted before
        /// display.
        /// </summary>
        public const string Feedback = "It's a beta: press {0} to report anything that misbehaves. Every report helps - thanks!";
    }
}
