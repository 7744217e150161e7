// Stand-in for NGUI's ActiveAnimation and the AnimationOrTween enums (not the real plug-in).
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Forward = 1 }
	public enum EnableCondition { DoNothing, EnableThenPlay }
	public enum DisableCondition { DisableAfterReverse = -1, DoNotDisable = 0, DisableAfterForward = 1 }
}

// The clips have no frames in a console run, so a played clip ends on the next frame.
public class ActiveAnimation : MonoBehaviour
{
	AnimationOrTween.Direction mDirection;
	AnimationOrTween.DisableCondition mDisable;

	public static ActiveAnimation Play(Animation anim, string clipName, AnimationOrTween.Direction playDirection, AnimationOrTween.EnableCondition enableBeforePlay, AnimationOrTween.DisableCondition disableCondition)
	{
		GameObject go = anim.gameObject;
		if (!go.activeInHierarchy)
		{
			if (enableBeforePlay != AnimationOrTween.EnableCondition.EnableThenPlay)
				return null;
			go.SetActive(true);
		}
		ActiveAnimation aa = go.GetComponent<ActiveAnimation>();
		if (aa == null)
			aa = go.AddComponent<ActiveAnimation>();
		aa.mDirection = playDirection;
		aa.mDisable = disableCondition;
		aa.enabled = true;
		return aa;
	}

	void Update()
	{
		enabled = false;
		if ((int)mDisable == (int)mDirection)
			gameObject.SetActive(false);
	}
}
