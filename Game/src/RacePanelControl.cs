/*
 * Car race setup panel that restores the track choice and the speed and grip sliders on enable and
 * saves them on disable, all under keys built from the internal game name. The "_online" suffix
 * gives offline and online play separate settings.
 */
using UnityEngine;

public class RacePanelControl : PFGamePanelControl<RacePanelControl> 
{
	public ASSingleSelectList TracksSelection;
	public UISlider SpeedSlider;
	public UISlider GripSlider;
	
	public GameObject RankingButton;

	public override string GetInternalGameName()
	{
		return "CarRaceGame" + (OnlineSetupControl.IsOfflineGame ? string.Empty : "_online");

	}
	public override string GetDisplayedGameName()
	{
		return "Car Race";
	}

	void OnEnable () 
	{
		// Ranking is online-only, while the tuning sliders exist only offline.
		RankingButton.gameObject.SetActive(!OnlineSetupControl.IsOfflineGame);

		SpeedSlider.gameObject.SetActive(OnlineSetupControl.IsOfflineGame);
		GripSlider .gameObject.SetActive(OnlineSetupControl.IsOfflineGame);

		// Defaults apply on first use: 0.25 for speed and 0.75 for grip.
		SpeedSlider.sliderValue= PlayerPrefs.GetFloat(GetInternalGameName() + "_"+SpeedSlider.gameObject.name, 0.25f);
		GripSlider.sliderValue = PlayerPrefs.GetFloat(GetInternalGameName() + "_"+GripSlider .gameObject.name, 0.75f);
		
		UpdateButtonsAndLists();
	}
	void OnDisable()
	{
		StoreSelectedListElement(TracksSelection);
		PlayerPrefs.SetFloat(GetInternalGameName()+ "_"+GripSlider .gameObject.name, GripSlider.sliderValue );
		PlayerPrefs.SetFloat(GetInternalGameName()+ "_"+SpeedSlider.gameObject.name, SpeedSlider.sliderValue);
	}
	
	public override void UpdateButtonsAndLists()
	{
		bool boughtgame = IsBought();

		// Must come before the load, so the load's fallback sees which tracks are visible in this
		// mode.
		UpdateList(TracksSelection);
		
		LoadSelectedListElement(TracksSelection, string.Empty);	
	}
	
	public override bool NeedToBuy()
	{
		bool needToBuy = false;

		// Only the track choice can require buying.
		needToBuy = needToBuy || IsPaidOnlySelected(TracksSelection);
		return needToBuy;
	}

	public float GetGripValue()
	{
		return GripSlider.sliderValue;
	}

	public float GetSpeedValue()
	{
		return SpeedSlider.sliderValue;
	}
}
