/*
 * Shows one message on a set of text meshes, optionally blinking, and optionally hides itself
 * after a set time. Timing uses real time since startup, so it is not affected by the game's time
 * scale.
 */
using UnityEngine;
using System.Collections.Generic;

public class CentralText : Singleton<CentralText> 
{
	public List<TextMesh> Texts;
	public Transform ScaleTransform;
	public GameObject ShadowBig, ShadowSmall;

	private bool doBlink = false;
	private float startShowTime;
	
	private float originalSize;
	private bool doAutoFadeOut;
	private float autoFadeOutTTL;

	private float lastRealTime;
	
	private void Awake()
	{
		ScaleTransform.gameObject.SetActive(false);
		// All texts are later sized relative to the first text's starting character size.
		originalSize = Texts[0].characterSize;
		doAutoFadeOut = false;
	}
	
	private void Start()
	{
		
		lastRealTime  = Time.realtimeSinceStartup;
	}
	
	public void SetAutoFadeOutTime(float time)
	{
		doAutoFadeOut = true;
		autoFadeOutTTL = time;
	}
	
	public void ShowShadow(bool showbig, bool showsmall)
	{
		ShadowBig.SetActive(showbig);
		ShadowSmall.SetActive(showsmall);
	}
	
	/// <summary>
	/// sizemul scales from that original size, so 2 doubles it. Hiding also clears blinking.
	/// </summary>
	public void SetText(string text, bool show, bool blink, float sizemul = 1.0f)
	{
		ScaleTransform.gameObject.SetActive(show);		
		if(show)
		{
			doBlink = blink;	
			
			foreach(TextMesh txt in Texts)
			{
				txt.text = text;
				txt.characterSize = sizemul*originalSize;
				startShowTime = Time.realtimeSinceStartup;
				
				txt.gameObject.SetActive(true);
			}
			
		}else
		{
			doBlink = false;
		}
	}
	
	private void Update()
	{
		
		// The delta is taken before the early return, so time spent hidden does not count against
		// a later auto fade-out.
		float dtime = Time.realtimeSinceStartup - lastRealTime;
		lastRealTime = Time.realtimeSinceStartup;
		
		if (!ScaleTransform.gameObject.activeSelf )
			return;
		
		if(doAutoFadeOut)
		{
			autoFadeOutTTL -= dtime;
			if(autoFadeOutTTL < 0.0f)
			{
				ScaleTransform.gameObject.SetActive(false);
				doAutoFadeOut = false;
				doBlink = false;
			}
		}
		
		if(doBlink)
		{
			float timediff = Time.realtimeSinceStartup - startShowTime;
			foreach(TextMesh txt in Texts)
			{
				// Texts are visible for the first half of each second: 1.3 s after showing gives
				// 0.3 and shows them, 1.7 s gives 0.7 and hides them.
				txt.gameObject.SetActive(Mathf.Repeat(timediff,1.0f) < 0.5f);
			}
		}
	}
}
