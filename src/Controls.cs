/*
 * Binds each card ability to a keyboard key from config and to a controller InputAction that is
 * built on first use. Resolve builds the actions once the game's input asset exists. It reserves
 * the explicitly configured buttons first, then gives each auto act the first candidate not used
 * by gameplay bindings or by another act. A rebind of the game's actions clears the resolved flag,
 * so the next query rebuilds everything. The press, hold, label and clash queries each check the
 * keyboard key and then the controller action.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine.InputSystem;
using Zorro.ControllerSupport;

namespace CampfireCards;

public static class Controls
{
	/// <summary>
	/// Values are used as indexes into _pad through (int)act, so they must stay contiguous from
	/// zero. Enum order also decides which act gets the first free auto button.
	/// </summary>
	public enum Act
	{
		BloodBattery,
		SecondWind,
		EmergencyPurge,
		SafetyNet,
		BuildScreen,
		ScavengerFood,
		ScavengerLuggage,
		ScavengerMisc,
		BugReport,
	}

	/// <summary>
	/// Compared case-insensitively by IsAuto and IsNone, and an empty string also counts as None.
	/// </summary>
	public const string Auto = "auto";
	public const string None = "none";

	// Buttons tried in order when a binding is set to auto.
	private static readonly string[] Candidates =
	{
		"<Gamepad>/dpad/up", "<Gamepad>/dpad/down", "<Gamepad>/dpad/left", "<Gamepad>/dpad/right",
		"<Gamepad>/select", "<Gamepad>/leftStickPress", "<Gamepad>/rightStickPress",
	};

	// Device prefixes skipped when collecting the gamepad buttons already in use.
	private static readonly string[] NotGamepad =
		{ "<keyboard>", "<mouse>", "<pointer>", "<touchscreen>", "<pen>" };

	/// <summary>
	/// Null until Resolve finds the input asset. A slot stays null for an act set to none, one with
	/// no free button, or one with a path that failed to parse.
	/// </summary>
	private static InputAction[] _pad;
	/// <summary>
	/// Cleared by the rebind handler so the next PadAction call rebuilds the actions.
	/// </summary>
	private static bool _resolved;
	/// <summary>
	/// Keeps the onActionChange handler subscribed only once across rebuilds.
	/// </summary>
	private static bool _watching;

	/// <summary>
	/// Maps only these four names; every other string, including other Act names, yields null.
	/// </summary>
	public static Act? ActOf(string ability) => ability switch
	{
		"BloodBattery" => Act.BloodBattery,
		"SecondWind" => Act.SecondWind,
		"EmergencyPurge" => Act.EmergencyPurge,
		"SafetyNet" => Act.SafetyNet,
		_ => null,
	};

	/// <summary>
	/// Keys clash only when both are set and not None. Controller paths are compared after Control
	/// strips the device, so &lt;Gamepad&gt;/dpad/up and &lt;XInputController&gt;/dpad/up count as
	/// the same button.
	/// </summary>
	public static bool SharesButton(Act a, Act b)
	{
		if (a == b) { return true; }
		var ka = KeyOf(a);
		var kb = KeyOf(b);
		if (ka != null && kb != null && ka.Value != Key.None && ka.Value == kb.Value) { return true; }

		var pa = PadAction(a);
		var pb = PadAction(b);
		return pa != null && pb != null && Control(pa.bindings[0].effectivePath) == Control(pb.bindings[0].effectivePath);
	}

	public static bool UsingGamepad
	{
		// Any exception from the input handler is treated as keyboard use.
		get { try { return InputHandler.GetCurrentUsedInputScheme() == InputScheme.Gamepad; } catch { return false; } }
	}

	public static bool WasPressed(Act act)
	{
		if (KeyPressed(KeyOf(act))) { return true; }
		var pad = PadAction(act);
		return pad != null && pad.WasPressedThisFrame();
	}

	// True when the key would land as text inside PEAK's focused input field.
	public static bool ProducesText(Act act)
	{
		ConfigEntry<Key> key = KeyOf(act);
		if (key == null || key.Value == Key.None) { return false; }
		Key k = key.Value;
		// Relies on the ordering of the Key enum: both ranges are inclusive spans of its values.
		return (k >= Key.Space && k <= Key.Digit0) || (k >= Key.NumpadEnter && k <= Key.Numpad9);
	}

	public static bool IsHeld(Act act)
	{
		if (KeyHeld(KeyOf(act))) { return true; }
		var pad = PadAction(act);
		return pad != null && pad.IsPressed();
	}

	public static string Label(Act act)
	{
		// On gamepad, the label shows the binding path without its device part. If anything
		// throws, it falls back to the key name, or "?" when no key is set.
		if (UsingGamepad)
		{
			var pad = PadAction(act);
			if (pad != null)
			{
				try
				{
					return InputControlPath.ToHumanReadableString(pad.bindings[0].effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);
				}
				catch { }
			}
		}
		ConfigEntry<Key> key = KeyOf(act);
		return key == null || key.Value == Key.None ? "?" : key.Value.ToString();
	}

	/// <summary>
	/// The default arm serves BuildScreen and any value not listed.
	/// </summary>
	private static ConfigEntry<Key> KeyOf(Act act) => act switch
	{
		Act.BloodBattery => Plugin.BloodBatteryKey,
		Act.SecondWind => Plugin.SecondWindKey,
		Act.EmergencyPurge => Plugin.EmergencyPurgeKey,
		Act.SafetyNet => Plugin.SafetyNetKey,
		Act.ScavengerFood => Plugin.ScavengerFoodKey,
		Act.ScavengerLuggage => Plugin.ScavengerLuggageKey,
		Act.ScavengerMisc => Plugin.ScavengerMiscKey,
		Act.BugReport => Plugin.BugReportKey,
		_ => Plugin.BuildScreenKey,
	};

	private static ConfigEntry<string> PadOf(Act act) => act switch
	{
		Act.BloodBattery => Plugin.BloodBatteryPad,
		Act.SecondWind => Plugin.SecondWindPad,
		Act.EmergencyPurge => Plugin.EmergencyPurgePad,
		Act.SafetyNet => Plugin.SafetyNetPad,
		Act.ScavengerFood => Plugin.ScavengerFoodPad,
		Act.ScavengerLuggage => Plugin.ScavengerLuggagePad,
		Act.ScavengerMisc => Plugin.ScavengerMiscPad,
		Act.BugReport => Plugin.BugReportPad,
		_ => Plugin.BuildScreenPad,
	};

	private static bool KeyPressed(ConfigEntry<Key> key)
	{
		var kb = Keyboard.current;
		if (kb == null || key == null || key.Value == Key.None) { return false; }
		try { var control = kb[key.Value]; return control != null && control.wasPressedThisFrame; }
		catch { return false; }
	}

	private static bool KeyHeld(ConfigEntry<Key> key)
	{
		var kb = Keyboard.current;
		if (kb == null || key == null || key.Value == Key.None) { return false; }
		try { var control = kb[key.Value]; return control != null && control.isPressed; }
		catch { return false; }
	}

	private static InputAction PadAction(Act act)
	{
		// Called on every query; after a successful build, _resolved makes this return at once.
		Resolve();
		return _pad == null ? null : _pad[(int)act];
	}

	// Actions are built once the asset is available and rebuilt only after a rebind.
	private static void Resolve()
	{
		if (_resolved) { return; }

		InputActionAsset asset = null;
		try { asset = InputSystem.actions; } catch { /* no input yet */ }
		if (asset == null) { return; }

		// Set before building so an act left without a button is not retried every frame, only
		// after a rebind.
		_resolved = true;
		WatchRebinds();
		// Disposes the previous actions so that old bindings stop firing after a rebuild.
		Release();

		var acts = (Act[])Enum.GetValues(typeof(Act));
		var configured = new string[acts.Length];
		var used = GameplayControls(asset);

		// Explicit choices are reserved first, so auto-assignment never takes them.
		var taken = new HashSet<string>(used);
		foreach (var act in acts)
		{
			ConfigEntry<string> wish = PadOf(act);
			// A missing or null entry is treated as auto, and whitespace is trimmed.
			string path = wish != null && wish.Value != null ? wish.Value.Trim() : Auto;
			configured[(int)act] = path;
			if (!IsAuto(path) && !IsNone(path)) { taken.Add(Control(path)); }
		}

		_pad = new InputAction[acts.Length];
		foreach (var act in acts)
		{
			string wish = configured[(int)act];
			string path = null;

			if (IsNone(wish))
			{
				// Deliberately off; the keyboard key still works.
				continue;
			}
			else if (IsAuto(wish))
			{
				foreach (string candidate in Candidates)
				{
					// IsUsed also matches parent controls, so if gameplay uses dpad, all four dpad
					// candidates are skipped and select is tried next.
					if (!IsUsed(taken, candidate)) { path = candidate; break; }
				}
				if (path == null)
				{
					Plugin.Log.LogWarning($"No free controller button for {act}: every candidate is used. Set Keys.{act}Gamepad to a button path, for example <Gamepad>/dpad/left.");
					continue;
				}
				// Reserved so the next auto act in enum order moves on to the following candidate.
				taken.Add(Control(path));
			}
			else
			{
				path = wish;
				// Explicit paths are checked only against gameplay bindings, not against other
				// abilities' explicit paths.
				if (IsUsed(used, path))
				{
					Plugin.Log.LogWarning($"Keys.{act}Gamepad ({path}) is also bound to a PEAK action; both will fire.");
				}
			}

			try
			{
				var action = new InputAction("CampfireCards_" + act, InputActionType.Button, path);
				action.Enable();
				// Warns only when a controller is connected, since with none connected no path
				// resolves to controls.
				if (action.controls.Count == 0)
				{
					if (Gamepad.all.Count > 0)
					{
						Plugin.Log.LogWarning($"Keys.{act}Gamepad ({path}) matches no button on the connected controller. Check the path, for example <Gamepad>/dpad/left.");
					}
				}
				_pad[(int)act] = action;
				Plugin.Log.LogInfo($"Controller button for {act}: {path}");
			}
			catch (Exception e)
			{
				// Thrown for a malformed path; the slot stays null and the keyboard key still
				// works.
				Plugin.Log.LogWarning($"Keys.{act}Gamepad ({path}) is not a valid button path: {e.Message}");
			}
		}
	}

	private static bool IsAuto(string w) => w.Equals(Auto, StringComparison.OrdinalIgnoreCase);
	/// <summary>
	/// Both helpers expect a non-null string, which the trimmed configured values guarantee.
	/// </summary>
	private static bool IsNone(string w) => w.Length == 0 || w.Equals(None, StringComparison.OrdinalIgnoreCase);

	private static void Release()
	{
		if (_pad == null) { return; }
		foreach (var action in _pad)
		{
			if (action != null) { action.Disable(); action.Dispose(); }
		}
		_pad = null;
	}

	// A change to the bound controls of PEAK's actions makes the next lookup rebuild ours.
	private static void WatchRebinds()
	{
		if (_watching) { return; }
		_watching = true;

		// Only flips the flag, so the rebuild happens lazily on the next PadAction call.
		InputSystem.onActionChange += (obj, change) =>
		{
			if (change != InputActionChange.BoundControlsChanged) { return; }
			InputActionAsset asset = null;
			try { asset = InputSystem.actions; } catch { }
			if (asset == null) { return; }
			bool ours = ReferenceEquals(obj, asset)
				|| (obj is InputActionMap map && map.asset == asset)
				|| (obj is InputAction action && action.actionMap != null && action.actionMap.asset == asset);
			if (ours) { _resolved = false; }
		};
	}

	// Gamepad paths already claimed by the loaded asset's gameplay actions; UI actions are skipped.
	private static HashSet<string> GameplayControls(InputActionAsset asset)
	{
		var used = new HashSet<string>();
		foreach (var map in asset.actionMaps)
		{
			if (string.Equals(map.name, "UI", StringComparison.OrdinalIgnoreCase)) { continue; }
			foreach (var action in map.actions)
			{
				// UI and navigation actions are left out, so their buttons stay available for
				// auto-assignment.
				if (action.name.StartsWith("UI", StringComparison.Ordinal) || action.name.StartsWith("Navigate", StringComparison.Ordinal)) { continue; }
				foreach (var binding in action.bindings)
				{
					if (binding.isComposite) { continue; }
					string path = binding.effectivePath;
					if (string.IsNullOrEmpty(path) || path[0] != '<') { continue; }
					int close = path.IndexOf('>');
					if (close < 0) { continue; }
					// Compares the lowercased device prefix: for example, <Keyboard>/space gives
					// <keyboard> and is skipped.
					if (Array.IndexOf(NotGamepad, path.Substring(0, close + 1).ToLowerInvariant()) >= 0) { continue; }
					used.Add(Control(path));
				}
			}
		}
		return used;
	}

	// A path conflicts when it or one of its parent controls is already in use, so dpad covers dpad/up.
	private static bool IsUsed(HashSet<string> used, string path)
	{
		string control = Control(path);
		int len = control.Length;
		// Trace for dpad/up: it checks dpad/up, then LastIndexOf finds the slash at 4 and it
		// checks dpad, then -1 ends the loop.
		while (len > 0)
		{
			if (used.Contains(control.Substring(0, len))) { return true; }
			len = control.LastIndexOf('/', len - 1);
		}
		return false;
	}

	private static string Control(string path)
	{
		// Removes the device and lowercases the rest: <Gamepad>/DPad/Up becomes dpad/up, and a
		// path with no slash is returned whole, lowercased.
		int i = path.IndexOf('/');
		return (i < 0 ? path : path.Substring(i + 1)).ToLowerInvariant();
	}
}
