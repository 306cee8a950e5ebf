/*
 * Builds a card's UI face and keeps its hover and claim look in step with input. CardFace.Build
 * stacks the frame, background, strip, masked art window, badge, name, optional flavour and
 * effects text on a card node inside a slot node. For interactive cards it attaches a Button and a
 * CardHover that share the frame image and rarity colour. CardHover changes scale and frame tint
 * on pointer and selection events, and a lock flag freezes that look while the claim flash runs.
 * BackdropClick passes clicks on to a callback.
 */
using System;
using System.Collections;
using System.Text;
using CampfireCards.Art;
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Generated;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BadgeRes = CampfireCards.Generated.Ui_CardRarity;

namespace CampfireCards.Ui;

/// <summary>
/// Builds a card face from top to bottom. It has a rarity-coloured frame and strip, the art
/// window, a badge naming the rarity and the card's name. The effects follow, with the flavour
/// line anchored to the card's bottom edge.
/// </summary>
public static class CardFace
{
	// Line height of the effects text.
	private const float LineHeight = Ui_CardEffects.LineHeight;

	/// <summary>interactive for cards that can be picked (shop, deck); false for cards that just show.</summary>
	public static CardFaceHandle Build(Transform parent, byte id, bool interactive)
	{
		Deck.TryGet(id, out var def);
		var theme = Deck.ThemeOf(def);
		var rarity = Deck.RarityColor(def.Rarity);
		var bg = theme.Bg.ToColor();
		var accent = theme.Accent.ToColor();

		// The card sits inside a same-sized slot, so CardHover can scale the card without resizing
		// the slot that the handle hands out.
		var slot = UiKit.Node(parent, "CardSlot", Ui_Card.Size);
		var card = UiKit.Node(slot.transform, "Card", Ui_Card.Size);
		var frame = card.AddComponent<Image>();
		frame.sprite = Shapes.Panel;
		frame.type = Image.Type.Sliced;
		frame.color = rarity;
		// Only interactive faces catch raycasts, so display-only cards let pointer events pass
		// through.
		frame.raycastTarget = interactive;

		// The background is 12 units smaller in each dimension, so the rarity-coloured frame shows
		// around it.
		var panel = UiKit.Panel(card.transform, "Background", Ui_Card.Size - Vector2.one * (Ui_Card.FrameWidth * 2f), bg, Shapes.Panel);
		panel.type = Image.Type.Sliced;

		var strip = UiKit.Panel(card.transform, "RarityStrip", new Vector2(Ui_Card.Size.x - 36f, Ui_Card.RarityStripHeight), rarity, Shapes.Panel);
		strip.type = Image.Type.Sliced;
		UiKit.Place(strip.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, -10f));

		// The window colour is the background pushed 45% toward black.
		var art = UiKit.Panel(card.transform, "ArtWindow", Ui_CardArt.Size,
			Color.Lerp(bg, Color.black, Ui_CardArt.WindowDarken), Shapes.Panel);
		art.type = Image.Type.Sliced;
		UiKit.Place(art.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, Ui_CardArt.Y));
		// The mask clips the glow and the art to the window, and showMaskGraphic keeps the
		// window's own colour visible.
		art.gameObject.AddComponent<Mask>().showMaskGraphic = true;
		UiKit.Place(UiKit.Panel(art.transform, "Glow", Vector2.one * Ui_CardArt.GlowSize,
				new Color(accent.r, accent.g, accent.b, Ui_CardArt.GlowAlpha), Shapes.Get(ArtShape.circle)).rectTransform,
			new Vector2(0.5f, 0.5f), Vector2.zero);
		CardArt.Build(art.rectTransform, def.Art, theme, def.Key);

		var rarityName = Deck.RarityName(def.Rarity);
		var badge = UiKit.Panel(card.transform, "RarityBadge",
			new Vector2(BadgeRes.Size.x, BadgeRes.BadgeHeight), rarity, Shapes.Panel);
		badge.type = Image.Type.Sliced;
		badge.pixelsPerUnitMultiplier = 2f;
		badge.raycastTarget = false;
		// Top offsets run strip -10, art -28, badge -166 and name -202; the effects box is placed
		// from the measured name height.
		UiKit.Place(badge.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, BadgeRes.Y));
		var rarityText = UiKit.Text(badge.transform, "RarityName",
			new Vector2(BadgeRes.Size.x, BadgeRes.BadgeHeight), BadgeRes.FontSize, BadgeRes.TextColor,
			TextAlignmentOptions.Center, FontStyles.Bold | FontStyles.UpperCase);
		UiKit.Place(rarityText.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero);
		rarityText.characterSpacing = BadgeRes.CharacterSpacing;
		rarityText.raycastTarget = false;
		rarityText.text = rarityName;
		// Size the badge to the rarity word, capped at its full width.
		float badgeWidth = Mathf.Min(BadgeRes.Size.x, rarityText.GetPreferredValues(rarityName).x + BadgeRes.PadX * 2f);
		badge.rectTransform.sizeDelta = new Vector2(badgeWidth, BadgeRes.BadgeHeight);
		rarityText.rectTransform.sizeDelta = new Vector2(badgeWidth, BadgeRes.BadgeHeight);

		var cardName = UiKit.Text(card.transform, "Name", Ui_CardName.Size,
			Ui_CardName.FontSize, Ui_CardName.Color, TextAlignmentOptions.Top, FontStyles.Bold | FontStyles.UpperCase);
		UiKit.Place(cardName.rectTransform, new Vector2(0.5f, 1f),
			new Vector2(0f, Ui_CardName.Y));
		UiKit.LineHeight(cardName, Ui_CardName.LineHeight);
		UiKit.AutoSize(cardName, Ui_CardName.MinFontSize);
		cardName.text = def.Name;
		// The mesh update refreshes textInfo for the new text, so lineCount is current before it
		// is used to measure the name.
		cardName.ForceMeshUpdate(true);
		// This is lines × font size × the 1.05 line height, with at least one line counted, so an
		// empty name still reserves space.
		var nameHeight = Mathf.Max(1, cardName.textInfo.lineCount) * cardName.fontSize * Ui_CardName.LineHeight;

		// flavour sits on the card's lowest band, anchored to its bottom edge.
		bool hasFlavor = !string.IsNullOrEmpty(def.Flavor);
		if (hasFlavor)
		{
			var flavour = UiKit.Text(card.transform, "Flavor", Ui_CardFlavor.Size,
				Ui_CardFlavor.FontSize, Soft(accent), TextAlignmentOptions.Center, FontStyles.Italic);
			UiKit.Place(flavour.rectTransform, new Vector2(0.5f, 0f), new Vector2(0f, Ui_CardFlavor.Y));
			UiKit.AutoSize(flavour, Ui_CardFlavor.MinFontSize);
			flavour.text = def.Flavor;
		}

		// the effects box runs from under the name down to the flavour line, or to the card's
		// bottom edge when there is none.
		float top = -Ui_CardName.Y + nameHeight + Ui_CardEffects.Gap;
		float bottom = hasFlavor ? Ui_CardFlavor.Y + Ui_CardFlavor.Size.y + Ui_CardFlavor.Gap : Ui_CardEffects.BottomPad;
		var effectsSize = new Vector2(Ui_CardEffects.Size.x,
			Mathf.Max(30f, Ui_Card.Size.y - top - bottom));
		var effect = UiKit.Text(card.transform, "Effects", effectsSize,
			Ui_CardEffects.FontSize, UiPalette.Text, TextAlignmentOptions.Top, FontStyles.Normal);
		UiKit.Place(effect.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, -top));
		UiKit.LineHeight(effect, LineHeight);
		UiKit.AutoSize(effect, Ui_CardEffects.MinFontSize);
		effect.text = EffectText(def);

		// Button and Hover stay null for non-interactive faces, so callers must check them before
		// use.
		var handle = new CardFaceHandle { Slot = slot, Inner = UiKit.Rect(card), Id = id };
		if (interactive)
		{
			handle.Button = card.AddComponent<Button>();
			// The Button's transitions act on the same frame image that CardHover tints.
			handle.Button.targetGraphic = frame;
			handle.Hover = card.AddComponent<CardHover>();
			handle.Hover.Frame = frame;
			handle.Hover.FrameColor = rarity;
			handle.Hover.CardId = id;
		}
		return handle;
	}

	/// <summary>the accent colour, slightly see-through, for the flavour line</summary>
	private static Color Soft(Color accent) => new(accent.r, accent.g, accent.b, Ui_CardFlavor.AccentAlpha);

	/// <summary>Row order is benefit, then the drawback when drawbacks are enabled, then any note
	/// the benefit hands back, shown small and faint.</summary>
	public static string EffectText(CardDef def)
	{
		var sb = new StringBuilder();
		// Benefit also returns an optional note through its out parameter, which is appended last.
		// Each coloured run is closed with its own tag.
		sb.Append(UiKit.ColorTag(Ui_CardEffects.GoodColor)).Append(CardPresentation.Benefit(def, out var note)).Append("</color>");
		// The drawback row needs both a non-empty Negative and the current setting, which is read
		// each time the text is built.
		if (!string.IsNullOrEmpty(def.Negative) && CardSettings.Current.DrawbacksEnabled)
		{
			sb.Append('\n').Append(UiKit.ColorTag(Ui_CardEffects.BadColor)).Append(CardPresentation.Text(def, def.Negative)).Append("</color>");
		}
		if (note != null)
		{
			sb.Append('\n').Append("<size=80%>").Append(UiKit.ColorTag(UiPalette.Faint))
				.Append(note).Append("</color></size>");
		}
		return sb.ToString();
	}
}

/// <summary>lift, tint and optional click for one card; inert while <see cref="_locked"/> so the slot holds its reveal look</summary>
public class CardHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
	public Image Frame;
	public Color FrameColor;
	/// <summary>The card this face shows.</summary>
	public byte CardId;
	/// <summary>
	/// While set, Raise and Lower return early, so pointer and selection events cannot change the
	/// claimed look.
	/// </summary>
	private bool _locked;

	/// <summary>The frame's tint, lifted a quarter of the way to white — what a hovered card reads as, and the
	/// flash a claimed one ends on.</summary>
	private Color Raised => Color.Lerp(FrameColor, Color.white, Ui_Card.HoverFrameBoost);

	public void OnPointerEnter(PointerEventData e) => Raise(sound: true);
	public void OnPointerExit(PointerEventData e) => Lower();
	/// <summary>Keyboard/gamepad cursors rest on buttons the same way the mouse hovers them — same
	/// lift, same tint as <see cref="OnPointerEnter"/>.</summary>
	public void OnSelect(BaseEventData e) => Raise(sound: true);
	public void OnDeselect(BaseEventData e) => Lower();

	private void Raise(bool sound)
	{
		if (_locked) return;
		transform.localScale = Vector3.one * UiTiming.HoverScale;
		if (Frame != null) Frame.color = Raised;
		if (sound) Sfx.Play(Ui_Card.SoundOn, Ui_Card.HoverVolume);
	}

	private void Lower()
	{
		if (_locked) return;
		transform.localScale = Vector3.one;
		if (Frame != null) Frame.color = FrameColor;
	}

	public void Lock()
	{
		// Raise runs before the lock is set, because once locked it would return early. Stopping
		// coroutines keeps an earlier flash from competing with the new one.
		Raise(sound: false);
		_locked = true;
		StopAllCoroutines();
		// StartCoroutine cannot run on an inactive object, so a disabled card is only raised.
		if (isActiveAndEnabled) StartCoroutine(Flash());
	}

	/// <summary>Releases the lock: a card that is still here stays raised, silently; otherwise it drops back.</summary>
	public void Unlock(bool stillHere)
	{
		// The lock is cleared before Raise or Lower runs, since both do nothing while it is set.
		StopAllCoroutines();
		_locked = false;
		if (stillHere) Raise(sound: false); else Lower();
	}

	/// <summary>The claim moment: a brief frame flash so confirming is felt. Runs on unscaled time, and
	/// it ends already raised — a player who has moved on may be pointing at the next card by the
	/// time it lands, and a Lower() here would overwrite that card's hover with this one's.</summary>
	private IEnumerator Flash()
	{
		float start = Time.unscaledTime;
		while (Frame != null && Time.unscaledTime - start < UiTiming.SelectedFlashSeconds)
		{
			// t runs from 0 to 1 over half a second. The ease-out curve 1-(1-t)^3 is already 0.875
			// at t=0.5, so the white fades quickly at first.
			float t = (Time.unscaledTime - start) / UiTiming.SelectedFlashSeconds;
			Frame.color = Color.Lerp(Color.white, Raised, 1f - (1f - t) * (1f - t) * (1f - t));
			yield return null;
		}
		// The loop can exit just short of t=1, so this sets the exact raised tint.
		if (Frame != null) Frame.color = Raised;
	}
}

/// <summary>Full-screen click catcher that reports a click anywhere through <see cref="OnClick"/>.</summary>
public class BackdropClick : MonoBehaviour, IPointerClickHandler
{
	public Action OnClick;
	/// <summary>
	/// When no handler is set, the click is ignored.
	/// </summary>
	public void OnPointerClick(PointerEventData e) => OnClick?.Invoke();
}

/// <summary>What Build hands back: the slot to lay out, the card inside it, its id, and for an
/// interactive face its button and hover.</summary>
public sealed class CardFaceHandle
{
	public GameObject Slot;
	public RectTransform Inner;
	public byte Id;
	public Button Button;
	public CardHover Hover;
}
