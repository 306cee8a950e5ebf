/*
 * Builds and runs a modal pick list for an item reward, created once under the shared canvas and
 * then reused. Show keeps only pool entries whose spawn-table index fits a byte and that the item
 * database knows, then Open rebuilds one button per entry and opens the window. A click goes
 * through Choose, which closes the window and then passes the item's spawn-table index to the
 * caller. Esc goes through Update to HideNow, which closes without an index. HideNow calls done
 * with true only when nothing was chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampfireCards.Art;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CampfireCards.Ui
{
    /// <summary>
    /// Pick window for a Mythic reward: lists the spawnable items of a pool and hands the
    /// chosen item's index back. Built on MenuWindow like the game's submenus, free-standing
    /// under the shared UI canvas.
    /// </summary>
    public class ItemChooser : MenuWindow
    {
        /// <summary>
        /// Set by Ensure on the first Show and reused for every later one.
        /// </summary>
        public static ItemChooser Instance { get; private set; }

        // MenuWindow state machine calls via reflection (non-public members).
        static readonly System.Reflection.MethodInfo OpenMethod = AccessTools.Method(typeof(MenuWindow), "Open");
        static readonly System.Reflection.MethodInfo CloseMethod = AccessTools.Method(typeof(MenuWindow), "Close");

        Image _panel;
        TextMeshProUGUI _title;
        TextMeshProUGUI _hint;
        /// <summary>
        /// Buttons of the current opening, top to bottom. Open destroys and refills them, and their
        /// order sets keyboard navigation and the first selection.
        /// </summary>
        readonly List<Button> _buttons = new List<Button>();

        /// <summary>
        /// Caller callbacks for the current opening. HideNow clears both before calling done, so a
        /// late click or a second close cannot reach them.
        /// </summary>
        Action<byte> _onChosen;
        Action<bool> _onClosed;     // true = closed without a choice (Esc / canceled)
        /// <summary>
        /// Set by the first click. It blocks a second click in the same opening and decides the
        /// flag HideNow passes to done.
        /// </summary>
        bool _chosen;

        /// <summary>
        /// The base class's cancel handling is off (closeOnUICancel false) because Update reads Esc
        /// itself and also clears the pause press.
        /// </summary>
        public override bool openOnStart => false;
        public override bool selectOnOpen => true;
        public override Selectable objectToSelectOnOpen => _buttons.Count > 0 ? _buttons[0] : null;
        public override bool closeOnPause => false;
        public override bool closeOnUICancel => false;
        public override bool blocksPlayerInput => true;
        public override bool showCursorWhileOpen => true;
        public override bool autoHideOnClose => true;
        public override GameObject panel => gameObject;

        public static bool IsOpen => Instance != null && Instance.isOpen;

        // Opens the chooser with every pool item that can be spawned; with none left,
        // reports done(false) at once. onChosen gets the item's index in the spawn table.
        public static void Show(string title, string[] pool, Action<byte> onChosen, Action<bool> done)
        {
            List<KeyValuePair<string, byte>> choices = new List<KeyValuePair<string, byte>>();
            foreach (string item in pool)
            {
                // The index must fit the byte that onChosen receives. An entry at 256 or beyond,
                // or missing from the table (-1), is skipped.
                int index = Array.IndexOf(Generated.CardTable.SpawnItems, item);
                if (index < 0 || index > byte.MaxValue)
                {
                    Plugin.Log.LogWarning("Mythic pool item not spawnable, skipped: " + item);
                    continue;
                }
                // Also skipped when the item database has no prefab, since there is then nothing
                // to name or spawn.
                if (!ItemDatabase.TryGetItem(item, out Item prefab) || prefab == null)
                {
                    Plugin.Log.LogWarning("Mythic pool item not spawnable, skipped: " + item);
                    continue;
                }
                choices.Add(new KeyValuePair<string, byte>(Pretty(prefab, item), (byte)index));
            }
            // With no usable entries the window is neither built nor opened, and done receives
            // false.
            if (choices.Count == 0)
            {
                Plugin.Log.LogWarning("Mythic pool empty after filtering; nothing to choose this fire.");
                done(false);
                return;
            }

            var window = Ensure();
            window.Open(title, choices, onChosen, done);
        }

        /// <summary>
        /// Display name comes from the prefab. Any exception or an empty name falls back to the raw
        /// pool string.
        /// </summary>
        static string Pretty(Item prefab, string fallback)
        {
            try { string n = prefab.GetItemName(null); if (!string.IsNullOrEmpty(n)) return n; } catch { }
            return fallback;
        }

        /// <summary>
        /// Creates the window on the first call only. The object is made inactive before the
        /// component is added, so it stays hidden until Open runs the base open call.
        /// </summary>
        static ItemChooser Ensure()
        {
            if (Instance != null) return Instance;
            // Free-standing directly under the shared canvas, stretched over the screen.
            var go = new GameObject("ItemChooser", typeof(RectTransform));
            go.transform.SetParent(UiKit.Canvas.transform, false);
            UiKit.Stretch(UiKit.Rect(go));
            go.SetActive(false);
            Instance = go.AddComponent<ItemChooser>();
            Instance.Build();
            return Instance;
        }

        /// <summary>
        /// Builds the fixed parts once: a screen-wide backdrop, and a centred panel with the title
        /// at the top and the hint at the bottom. Choice buttons are added per opening in Open.
        /// </summary>
        void Build()
        {
            var backdrop = UiKit.Panel(transform, "Backdrop", Vector2.zero, Generated.Ui_ItemChooser.Backdrop);
            UiKit.Stretch(backdrop.rectTransform);
            backdrop.raycastTarget = true;              // swallow clicks outside the panel

            _panel = UiKit.Panel(transform, "Panel", Generated.Ui_ItemChooser.Size, Generated.Ui_ItemChooser.Panel, Shapes.Panel);
            _panel.type = Image.Type.Sliced;
            UiKit.Place(_panel.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero);

            _title = UiKit.Text(_panel.transform, "Title", new Vector2(Generated.Ui_ItemChooser.Size.x - 40f, 48f), Generated.Ui_ItemChooser.TitleFontSize, Generated.Ui_ItemChooser.TitleColor, TextAlignmentOptions.Center, FontStyles.Bold | FontStyles.UpperCase);
            UiKit.Place(_title.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, -18f));
            UiKit.AutoSize(_title, 20f);

            _hint = UiKit.Text(_panel.transform, "Hint", new Vector2(Generated.Ui_ItemChooser.Size.x - 40f, 30f), Generated.Ui_ItemChooser.HintFontSize, Generated.Ui_ItemChooser.HintColor, TextAlignmentOptions.Center, FontStyles.Italic);
            UiKit.Place(_hint.rectTransform, new Vector2(0.5f, 0f), new Vector2(0f, 14f));
            _hint.text = Generated.Ui_ItemChooser.Hint;

            gameObject.SetActive(false);
        }

        /// <summary>
        /// May run while the window is already open; the content and callbacks are then replaced
        /// and the base open call is skipped.
        /// </summary>
        void Open(string title, List<KeyValuePair<string, byte>> choices, Action<byte> onChosen, Action<bool> done)
        {
            _onChosen = onChosen;
            _onClosed = done;
            _chosen = false;
            _title.text = title;

            // Destroy is deferred to the end of the frame, so the list is cleared at once to keep
            // stale buttons out of navigation and selection.
            foreach (var button in _buttons) if (button != null) Destroy(button.gameObject);
            _buttons.Clear();

            float buttonHeight = Generated.Ui_ItemChooser.ButtonHeight, step = buttonHeight + Generated.Ui_ItemChooser.ButtonGap;
            // Buttons are 56 high on a 68 step, so the last gap is dropped. Three choices give 3 ×
            // 68 − 12 = 192, and the panel becomes the larger of its constant height and 192 + 130
            // = 322.
            float listHeight = choices.Count * step - (step - buttonHeight);
            // Grow the panel height to fit the list.
            _panel.rectTransform.sizeDelta = new Vector2(Generated.Ui_ItemChooser.Size.x, Mathf.Max(Generated.Ui_ItemChooser.Size.y, listHeight + 130f));

            // Place pins each button by its top edge. The first sits 78 below the panel top, under
            // the title, so three buttons start at −78, −146 and −214.
            float y = -78f;
            for (int i = 0; i < choices.Count; i++)
            {
                var data = choices[i];
                var go = UiKit.Node(_panel.transform, "Choice", new Vector2(Generated.Ui_ItemChooser.ButtonWidth, buttonHeight));
                UiKit.Place(UiKit.Rect(go), new Vector2(0.5f, 1f), new Vector2(0f, y));
                var img = go.AddComponent<Image>();
                img.sprite = Shapes.Panel;
                img.type = Image.Type.Sliced;
                img.color = Generated.Ui_ItemChooser.ButtonColor;
                img.raycastTarget = true;

                var label = UiKit.Text(go.transform, "Label", new Vector2(436f, buttonHeight), Generated.Ui_ItemChooser.FontSize, Generated.Ui_ItemChooser.TextColor, TextAlignmentOptions.Center, FontStyles.Bold);
                UiKit.Place(label.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero);
                UiKit.AutoSize(label, 16f);
                label.text = data.Key;

                var button = go.AddComponent<Button>();
                button.targetGraphic = img;
                byte captured = data.Value;
                button.onClick.AddListener(() => Choose(captured));
                _buttons.Add(button);
                y -= step;
            }

            for (int i = 0; i < _buttons.Count; i++)
            {
                // Explicit up/down links between neighbours, with no wrap at either end and
                // nothing to the left or right.
                var nav = new Navigation { mode = Navigation.Mode.Explicit };
                nav.selectOnUp = i > 0 ? (Selectable)_buttons[i - 1] : null;
                nav.selectOnDown = i + 1 < _buttons.Count ? (Selectable)_buttons[i + 1] : null;
                _buttons[i].navigation = nav;
            }

            if (!isOpen) OpenMethod.Invoke(this, null);

            Sfx.Play(Generated.Ui_ItemChooser.SoundOn, 1f);
            try { UIInputHandler.SetSelectedObject(_buttons[0].gameObject); }
            catch (Exception e) { Plugin.Log.LogWarning("controller selection skipped: " + e.Message); }
        }

        void Choose(byte index)
        {
            if (_chosen) return;
            _chosen = true;
            Sfx.Play("cardPick", 1f);
            // HideNow nulls _onChosen, so the callback is read here first. The caller therefore
            // sees done(false) before onChosen(index).
            var chosen = _onChosen;
            HideNow();                      // fires done(false); the choice callback was taken first
            chosen?.Invoke(index);
        }

        // Close without taking an index (Esc, or a caller closing the window).
        public void HideNow()
        {
            // Returns at once when the window is not open, so a repeated close does nothing.
            if (!isOpen) return;
            CloseMethod.Invoke(this, null);
            var done = _onClosed;
            _onClosed = null;
            _onChosen = null;
            // True means nothing was picked. Choose sets _chosen first, so a pick always reports
            // false here.
            done?.Invoke(!_chosen);
        }

        protected override void Update()
        {
            base.Update();
            if (!isOpen) return;

            // Esc closes with no choice and consumes the pause press, so the pause menu
            // does not open on the same press.
            bool escape;
            // Any exception while reading the input counts as no press.
            try { escape = UIInputHandler.action_cancel != null && UIInputHandler.action_cancel.WasPressedThisFrame(); }
            catch { escape = false; }
            if (escape)
            {
                // The pause flag is cleared before closing; a failure here still lets the window
                // close.
                try { var c = Character.localCharacter; if (c != null && c.input != null) c.input.pauseWasPressed = false; }
                catch { }
                HideNow();
            }
        }
    }
}
