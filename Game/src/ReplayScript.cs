/*
 * Records the transforms of registered objects into a ring buffer holding the last 120 physics
 * steps, and replays that clip in a loop at three-quarter speed. AddTransform registers objects,
 * optionally with all their children. StartRecord resets the buffer, after which FixedUpdate
 * stores one frame per step. StartReplay switches to playback, and LateUpdate then writes the
 * frame for the elapsed time back to every transform; recording stops, since only Recording mode
 * writes frames.
 */
using System.Collections.Generic;
using UnityEngine;
using FarseerPhysics.Dynamics;

public class ReplayScript : MonoBehaviour
{
	int MaxFrameCount;
	
	List<Transform> Recorded;
	public struct TransformData
	{
		public Vector3 Position;
		public Quaternion Rotation;
		public Vector3 LocalScale;
	}
	
	private int currentRecordFrame = 0;
	private int clipFrameCount = 0;
	
	
	private float replayStartTime = 0;
	
	private Dictionary<Transform, TransformData[]> mRecords = null;
	
	enum ReplayScriptMode
	{
		None,Recording, Playing
	}
	
	ReplayScript.ReplayScriptMode mode = ReplayScriptMode.None;
	
	void Awake()
	{
		MaxFrameCount = 120;
	}
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	public bool IsReplaying()
	{
		return mode == ReplayScriptMode.Playing;
	}
	
	public float GetReplayTime()
	{
		return Time.realtimeSinceStartup - replayStartTime;
	}
	
	public void AddTransform(Transform t, bool addchildren)
	{
		if (Recorded == null)
			Recorded = new List<Transform>();
		if (mRecords == null)
			mRecords = new Dictionary<Transform, TransformData[]>();
	
		Recorded.Add(t);
		// Dictionary.Add throws if the same transform is registered twice; each transform gets its
		// own buffer of MaxFrameCount entries.
		mRecords.Add(t, new TransformData[MaxFrameCount]);
		
		if (addchildren)
			for (int i = 0; i < t.childCount; i++)
			{
				AddTransform(t.GetChild(i),true);	
			}
	}
	
	public void StartReplay()
	{
		replayStartTime = Time.realtimeSinceStartup;
		mode = ReplayScriptMode.Playing;
	}
	
	public void StartRecord()
	{
		clipFrameCount = 0;
		currentRecordFrame = 0;
		mode = ReplayScriptMode.Recording;
	}
	
	void Reset()
	{
	}
	
	void RecordObject(Transform t)
	{
		TransformData[] dat = mRecords[t];
		int frame =currentRecordFrame;
		dat[frame].Position = t.position;
		dat[frame].Rotation = t.rotation;
		dat[frame].LocalScale = t.localScale;
	}
	
	void SetReplayFrame(int frameid)
	{
		foreach (var t in Recorded)
		{
			var dat = mRecords[t];
			var frameData = dat[frameid];
			t.rotation = frameData.Rotation;
			t.position = frameData.Position;
			t.localScale = frameData.LocalScale;
			
			var fsb = t.GetComponent<FSBodyComponent>();
			if (fsb != null)
			{
				// Moves the physics body too, in x and y only, so it matches the replayed
				// transform.
				fsb.body.Position = new Microsoft.Xna.Framework.FVector2(t.position.x, t.position.y);
			}
		}
	}
	
	void FixedUpdate()
	{
		
		
		if (mode == ReplayScriptMode.Recording)
		{
			//add new frame, remove old frame
			
			foreach (var r in Recorded)
			{
				RecordObject(r);
			}
			
			// currentRecordFrame is the next slot to write and wraps at MaxFrameCount;
			// clipFrameCount counts stored frames up to that limit.
			currentRecordFrame++;
			clipFrameCount++;
			if (currentRecordFrame >= MaxFrameCount)
				currentRecordFrame = 0;
			
			if (clipFrameCount > MaxFrameCount) clipFrameCount = MaxFrameCount;
		}
	}
	
	void LateUpdate()
	{
		if (mode != ReplayScriptMode.Playing) return;
		
		if (clipFrameCount == 0) return;
		
		float playTime = GetReplayTime() * 0.75f;
		
		//time to clip frame number
		int clipStartFrame = currentRecordFrame - clipFrameCount;
		
		int frameNum = Mathf.FloorToInt(playTime / Time.fixedDeltaTime);
		
		//modulo frames
		int passedFrame = MathMod(frameNum,clipFrameCount);
		
		int frameAbs = MathMod(clipStartFrame + passedFrame, MaxFrameCount);
		
		SetReplayFrame(frameAbs);
	}
	
	private static int MathMod(int a,int b)
	{
		// C#'s % keeps the sign of a, so -7 % 5 is -2; adding b and taking % again gives 3, a
		// result in 0..b-1 for positive b.
		return ((a%b)+b)%b ;
	}
}
