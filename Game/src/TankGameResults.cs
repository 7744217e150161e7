/*
 * Awake hides the results panel and each place text. ShowFinalScreen then toggles the panel, and
 * SetPlaceText shows one text by index with its own color and string.
 */
using System.Collections.Generic;
using UnityEngine;

public class TankGameResults : Singleton<TankGameResults>
{
	public ColliderButton RestartButton;
	public ColliderButton ContinueButton;
	
	public List<TextMesh> BigScores;
	public TextMesh TimeLeft;
	public Transform BigScaleTransform;
	
	
    void Awake()
    {
	   BigScaleTransform.gameObject.SetActive(false);
	   foreach( TextMesh   m in BigScores )
	   {
	     m.gameObject.SetActive(false); 
	   }
	   
    }
	
    void Start()
    {
	 
    }
    void Update ()
    {
    }		

	public void ShowFinalScreen( bool v )
	{
	  BigScaleTransform.gameObject.SetActive(v);
	}
	
	public void SetPlaceText( int id, string str , Color  c )
	{
	  // id must lie between 0 and BigScores.Count - 1, or the list indexer throws; only texts
	  // passed here become visible again after Awake.
	  BigScores[id].gameObject.SetActive(true);
	  BigScores[id].GetComponent<Renderer>().material.color = c;
	  BigScores[id].text = str;
	}
	
	
}
