using UnityEngine;

// One entry of an ASSingleSelectList; a tap selects it and the highlight shows the selection.
public class ASListElement : MonoBehaviour
{
	public string Identifier;
	public bool defaultSelected;
	public GameObject SelectionHighlight;

	ASSingleSelectList list;

	public void SetList(ASSingleSelectList l)
	{
		list = l;
	}

	public void Select()
	{
		SelectionHighlight.SetActive(true);
	}

	public void Deselect()
	{
		SelectionHighlight.SetActive(false);
	}

	void OnClick()
	{
		list.OnListSelect(this);
	}
}
