/*
 * The results board. It collects the per-column text meshes once and fills rows on demand through
 * SetPlace. StartMoveToFinalPosition scales and moves the board into place, then shows the restart
 * and continue buttons. Row indexes follow the sort order of the text objects' names.
 */
using UnityEngine;
using System;
using System.Collections;

public class GameResults : Singleton<GameResults> 
{
	public ColliderButton RestartButton;
	public ColliderButton ContinueButton;
	public GameObject PlacementParent;
	public GameObject NameParent;
	public GameObject GameResultParent;
	public GameObject RankingPointsParent;
	public GameObject DisconnectParent;
	
	
	private TextMesh[] PlacementTexts;
	private TextMesh[] NameTexts;
	private TextMesh[] GameResultTexts;
	private TextMesh[] RankingPointsTexts;
	private TextMesh[] DisconnectedTexts; 
	
	public Transform ScaleTransform;
	public float FinalScaleMultiplier;
	public Vector3 FinalPositionOffset;
	public float FinalAnimationLength;
	
	bool finalAnimationStarted = false;
	float finalAnimationStartTime;
	
	Vector3 initLocalScale;
	Vector3 initLocalPosition;
	
	
	private void Awake()
	{
		initLocalScale = ScaleTransform.localScale;
		initLocalPosition = ScaleTransform.localPosition;
		
		// These objects are activated only for the lookups below, because GetComponentsInChildren
		// skips inactive objects by default. Everything is hidden again afterwards.
		ScaleTransform.gameObject.SetActive(true);	
		RestartButton.gameObject.SetActive(true);
		ContinueButton.gameObject.SetActive(true);
		
		PlacementTexts = GetSortedTextMeshs(PlacementParent);
		NameTexts = GetSortedTextMeshs(NameParent);
		GameResultTexts = GetSortedTextMeshs(GameResultParent);
		RankingPointsTexts = GetSortedTextMeshs(RankingPointsParent);
		DisconnectedTexts = GetSortedTextMeshs(DisconnectParent);
		
		ScaleTransform.gameObject.SetActive(false);	
		RestartButton.gameObject.SetActive(false);
		ContinueButton.gameObject.SetActive(false);
	}
	
	private void Start()
	{
		
	}
	
	
	public TextMesh[] GetSortedTextMeshs(GameObject parent)
	{
		TextMesh[] meshes = parent.GetComponentsInChildren<TextMesh>();
		// Names are compared as strings, so an object named "Row10" sorts before one named "Row2",
		// and this order defines the row index. Every row starts hidden, so only rows that are
		// filled appear.
		Array.Sort(meshes, (TextMesh m1, TextMesh m2) => m1.gameObject.name.CompareTo(m2.gameObject.name));
		
		foreach(var m in meshes)
		{
			m.gameObject.SetActive(false);
		}
		
		return meshes;		
		
	}
	
	public void StartMoveToFinalPosition()
	{
		StartCoroutine(MoveToFinalPosition());
	}
	
	private IEnumerator MoveToFinalPosition()
	{		
		ScaleTransform.gameObject.SetActive(true);
		finalAnimationStartTime = Time.realtimeSinceStartup;
		finalAnimationStarted = true;
		
		
		// WaitForSeconds uses scaled time, while the scale animation in Update uses real time.
		yield return new WaitForSeconds(FinalAnimationLength);
		
		
		// Restart is shown only when no GARTANEX_Client instance exists.
		RestartButton.gameObject.SetActive(!Singleton<GARTANEX_Client>.IsThereInstance());
		ContinueButton.gameObject.SetActive(true);
	}
	
	private void Update()
	{
		if(finalAnimationStarted)
		{
			
			float dtime = Time.realtimeSinceStartup - finalAnimationStartTime;
			
			// Progress is clamped to 0..1 and squared for an ease-in, so halfway through the board
			// is at 0.25 of its final scale and offset. The 0.0001 keeps the first frame's scale
			// above zero. After the end, s stays at 1.
			float s = Mathf.Clamp01(0.0001f + dtime  / FinalAnimationLength);			
			s *= s;
			
			ScaleTransform.localScale = initLocalScale * (s * FinalScaleMultiplier);
			
			ScaleTransform.localPosition = initLocalPosition + s * FinalPositionOffset;
		}
	}
	
	public void SetPlace(int posid, string place, string name, string resulttext, string rankingtext, string disconnected, Color c)
	{
		SetTextMesh(posid, PlacementTexts, place, c);
		SetTextMesh(posid, NameTexts, name, c);
		SetTextMesh(posid, GameResultTexts, resulttext, c);
		SetTextMesh(posid, RankingPointsTexts, rankingtext, c);
		SetTextMesh(posid, DisconnectedTexts, disconnected, c);
	}
	
	private void SetTextMesh(int id, TextMesh[] tms, string text, Color col)
	{
		// id must be below the number of text meshes under each parent, or the index throws.
		TextMesh timesh = tms[id];
		timesh.text = text;
		timesh.GetComponent<Renderer>().material.color = col;
		timesh.gameObject.SetActive(true);
	}
	
	
}
