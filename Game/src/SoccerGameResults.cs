/*
 * Hides the result panel and every score text in Awake. ShowFinalScreen then toggles the panel,
 * and SetFinalText reveals, colors and fills one text chosen by list index.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoccerGameResults : Singleton<SoccerGameResults>
{
	public ColliderButton RestartButton;
	public ColliderButton ContinueButton;
	
	public List<TextMesh> FinalScoreTexts;
	public Transform FinalTransform;
	
	bool showTime=false;
	float timeLeft = 0;
	
    void Awake()
    {
	   FinalTransform.gameObject.SetActive(false);
	   foreach( TextMesh   m in FinalScoreTexts )
	   {
	     m.gameObject.SetActive(false); 
	   }
	   
	   showTime=false; timeLeft = 0;
    }
	
    void Start()
    {
	 
    }
	

	public void ShowFinalScreen( bool v )
	{
	  FinalTransform.gameObject.SetActive(v);
	}
	
	public void SetFinalText( int id, string str , Color  c )
	{
	  FinalScoreTexts[id].gameObject.SetActive(true);
	  // Reading material gives this renderer its own material instance, so the new color touches
	  // only this text.
	  FinalScoreTexts[id].GetComponent<Renderer>().material.color = c;
	  FinalScoreTexts[id].text = str;
	}
	
}
