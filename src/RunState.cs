/*
 * Holds the flags for the current run and resets them, along with the run state of other
 * subsystems, in a single Reset call.
 */
using System.Collections.Generic;
using CampfireCards.Abilities;
using CampfireCards.Cards;
using CampfireCards.Net;
using CampfireCards.Ui;

namespace CampfireCards;

public static class RunState
{
	/// <summary>
	/// Reset leaves this flag unchanged.
	/// </summary>
	public static bool OnIsland;
	public static bool RunStarted;
	public static bool SentOpeningArrival;
	public static readonly HashSet<Campfire> ArrivedFires = new();

	/// <summary>
	/// -1 marks not grounded; Reset restores it.
	/// </summary>
	public static float GroundedSince = -1f;

	public static void Reset()
	{
		RunStarted = false;
		SentOpeningArrival = false;
		GroundedSince = -1f;
		ArrivedFires.Clear();
		Effects.Reset();
		Hooks.ResetStatusCarries();
		Hooks.ResetEndGameHold();
		PickSession.Reset();
		Ability_EternalCampfire.Arbiter.Reset();
		NetHandlers.Reset();
		Hooks.ResetRunTracking();
		Hud.ClearMarkers();
		DeckScreen.HideIfOpen();
		BugReportScreen.HideIfOpen();
	}

	public static bool IsGameplayScene(string name)
		=> name != null && (name.Contains("Island") || name.Contains("Level_"));
}
