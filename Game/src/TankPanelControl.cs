/*
 * Sets up the Tank Fight panel. On enable it shows the ranking button only online and the
 * reflect-shots checkbox only offline, restores the saved checkbox state and refreshes the map
 * list. On disable it writes both choices back. NeedToBuy reports whether the selected map is
 * paid-only.
 */
using UnityEngine;

public class TankPanelControl : PFGamePanelControl<TankPanelControl>
{
	public ASSingleSelectList MapSelection;
	public GameObject RankingButton;
	public UICheckbox ReflectShotsCheckBox;

	public override string GetInternalGameName()
	{
		// Online uses a separate key prefix, so offline and online map choices are stored apart.
		return "TankFightGame" + (OnlineSetupControl.IsOfflineGame ? string.Empty : "_online");
	}
	public override string GetDisplayedGameName()
	{
		return "Tank Fight";
	}

	void OnEnable()
	{
		// Ranking is online-only; reflecting shots is a local-game option.
		RankingButton.SetActive(!OnlineSetupControl.IsOfflineGame);
		ReflectShotsCheckBox.gameObject.SetActive(OnlineSetupControl.IsOfflineGame);
		// With no stored value, reflecting shots starts on.
		ReflectShotsCheckBox.isChecked = TwoPlayerFunSettings.GetCheckBox("Settings_Tank_ReflectShots", true);

		UpdateButtonsAndLists();
	}
	public void OnDisable()
	{
		TwoPlayerFunSettings.SetCheckBox("Settings_Tank_ReflectShots", ReflectShotsCheckBox.isChecked);
		StoreSelectedListElement(MapSelection);
	}

	public override void UpdateButtonsAndLists()
	{
		UpdateList(MapSelection);
		LoadSelectedListElement(MapSelection, string.Empty);
	}

	public override bool NeedToBuy()
	{
		return IsPaidOnlySelected(MapSelection);
	}

	/// <summary>
	/// Online the checkbox is hidden but still holds the value loaded in OnEnable.
	/// </summary>
	public bool IsReflectMode()
	{
		return ReflectShotsCheckBox.isChecked;
	}
}
