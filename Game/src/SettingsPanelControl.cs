/*
 * On each enable, syncs the sound checkbox with the settings and hides the purchase and restore
 * buttons once the full version is owned.
 */
using UnityEngine;

public class SettingsPanelControl : MonoBehaviour 
{
	public UICheckbox PlaySoundCheckbox;
	public GameObject PurchaseFullVersion;
	public GameObject RestorePurchasese;

	void OnEnable()
	{
		PlaySoundCheckbox.isChecked = TwoPlayerFunSettings.GetSoundOn();
		bool boughtgame = TwoPlayerFunSettings.GetFullVersion();
		PurchaseFullVersion.SetActive(!boughtgame);
		RestorePurchasese.SetActive(!boughtgame);
	}

}
