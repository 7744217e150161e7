/*
 * Drives the crowd ambience loop. StartGame and Goal set volume and pitch targets with a rate that
 * reaches them in a given time, and Update steps the current values toward them in real time. On
 * top of that it adds a slow 15-second swell and, before a goal, a boost from
 * SetMinBallGoalDistance. A volume multiplier of zero stops the loop.
 */
using UnityEngine;

public class SoccerSoundControl : Singleton<SoccerSoundControl>
{
	public AudioSource AudienceLoop;
	public AudioClip AudienceGoalClip;
	public AudioClip StartWhistle;
	
	float audienceVolumeTarget;
	float audienceBlendTime;
	float audiencePitchTarget;
	// in units per second:
	float pitchChangeSpeed;
	float volumeChangeSpeed;
	float currentBaseVol;
	float currentBasePitch;
	
	float LastUpdateTime;
	
	float goalDistMul;
	
	bool afterGoalMode;
	float realStartTime;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		LastUpdateTime = Time.realtimeSinceStartup;
		
		AudienceLoop.volume = 0.1f;
		AudienceLoop.pitch = 1f;
		
		currentBaseVol = 0.025f;
		currentBasePitch = 0.95f;
	
		afterGoalMode = false;
		
		realStartTime = Time.realtimeSinceStartup;
		LastUpdateTime = 0f;
		
		if (!TwoPlayerFunSettings.GetSoundOn())
		{
			AudienceLoop.Stop();
		}
		else
		{
			AudienceLoop.Play();
		}
	}
 	
	public void BeforeGame()
	{
	}
	
	public void StartGame()
	{
		afterGoalMode = false;
		
		audienceVolumeTarget = 0.07f;
		audiencePitchTarget = 1f;
		
		UpdateChangeSpeed(1.5f);
		
		TwoPlayerFunGlobal.PlayClip(StartWhistle, Vector3.zero, 0.6f, 1.3f + Random.value * 0.1f);
	}
	
	public void SetMinBallGoalDistance(float d)
	{
		goalDistMul = d;
	}
	
	public void Goal()
	{
		afterGoalMode = true;
		
		TwoPlayerFunGlobal.PlayClip(AudienceGoalClip, transform.position, 1.0f, 1.0f);
		
		audienceVolumeTarget = 1f;
		audiencePitchTarget = 1.05f;
		UpdateChangeSpeed(1f);
	}

	// duration in seconds
	void UpdateChangeSpeed(float t)
	{
		// The rates close the gap in t seconds: 0.025 to 0.07 in 1.5 s gives 0.03 per second.
		volumeChangeSpeed = Mathf.Abs((audienceVolumeTarget - currentBaseVol) / t);
		pitchChangeSpeed = Mathf.Abs((audiencePitchTarget - currentBasePitch) / t);
	}
	
	/// <summary>
	/// Steps toward the target by at most stepsize without overshooting, and holds there once
	/// reached.
	/// </summary>
	static float MoveTo(float stepsize, float currentvalue, float target)
	{
		float direction = (target - currentvalue);
		
		float sign = Mathf.Sign(direction);
		direction = Mathf.Abs(direction);
		if (direction < stepsize)
		{
			stepsize = direction;
		}
		
		return currentvalue + stepsize * sign;
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		float volumeMul = TwoPlayerFunSettings.GetVolumeMultiplier();
		
		if (volumeMul == 0f)
		{
			if (AudienceLoop.isPlaying)
			{
				AudienceLoop.Stop();
			}
			
			return;
		}
		
		// Real time is unaffected by Time.timeScale, and a step is capped at 0.1 s so a long stall
		// doesn't jump.
		float relTime = Time.realtimeSinceStartup - realStartTime;
		float dtime = relTime - LastUpdateTime;
		const float MaxDTime = 0.1f;
		if (dtime > MaxDTime)
		{
			dtime = MaxDTime;
		}
		LastUpdateTime = relTime;
		
		// Both factors share one 15-second sine: volume varies by plus or minus 25% and pitch by
		// plus or minus 5%.
		float effectVolFactor = 1f + Mathf.Sin(relTime * Mathf.PI * 2f / 15f) * 0.25f;
		float effectPitchFactor = 1f + Mathf.Sin(relTime * Mathf.PI * 2f / 15f) * 0.05f;
		float effectLocalVolFactor = 1f;
		float effectLocalPitchFactor = 0f;
		
		if (!afterGoalMode)
		{
			// Grows with the distance of goalDistMul from 1: goalDistMul 0.2 gives 1.2 times the
			// volume and +0.032 pitch.
			effectLocalVolFactor = 1f + Mathf.Abs(1f - goalDistMul) * 0.25f;
			
			effectLocalPitchFactor = Mathf.Abs(1f - goalDistMul) * 0.04f;
		}
		
		currentBaseVol = MoveTo(volumeChangeSpeed * dtime, currentBaseVol, audienceVolumeTarget * effectLocalVolFactor);
		currentBasePitch = MoveTo(pitchChangeSpeed * dtime, currentBasePitch, audiencePitchTarget + effectLocalPitchFactor);
		
		// Clamped to 0..1 before the user multiplier.
		AudienceLoop.volume = Mathf.Clamp01(currentBaseVol * effectVolFactor) * volumeMul;
		AudienceLoop.pitch = currentBasePitch * effectPitchFactor;
	}
}
