/*
 * Singleton exposing the top and center text meshes and the center box for other code to fill.
 */
using UnityEngine;

public class ServerInfoText : Singleton<ServerInfoText>
{
	public TextMesh TopText;
	public GameObject CenterTextBox;
	public TextMesh CenterText;
}
