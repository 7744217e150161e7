/*
 * Tracks one selected element among this object's child list elements and scrolls the selected
 * element into view in its draggable panel. Initialize builds the element list once from active
 * children and links each element back to this list with SetList. It then selects the first
 * element flagged as default selected, falling back to the first element unless
 * NoneOnSelectedAllowed is set. GetElements and SetSelected call Initialize themselves, so they
 * work before Awake has run. Every selection goes through OnListSelect, which updates the elements
 * and then fires onSelectionChanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class ASSingleSelectList : MonoBehaviour {
    public bool NoneOnSelectedAllowed = false;
    public delegate void OnSelectionChanged();

    List<ASListElement> elements;
    ASListElement selected = null;
    public OnSelectionChanged onSelectionChanged;

    public ASListElement GetSelected() {
        return selected;
    }

    public string GetSelectedIdentifier() {
        if (selected == null)
            return null;
        return selected.Identifier;
    }

    public List<ASListElement> GetElements() {
        Initialize();
        return elements;
    }

    /// <summary>
    /// Every element is deselected before s is selected, so only s shows as selected, and listeners
    /// run after that. s must be non-null and the element list must already exist.
    /// </summary>
    public void OnListSelect(ASListElement s) {
        selected = s;
        foreach(ASListElement e in elements) {
                e.Deselect();   
        }
        s.Select();
        if (onSelectionChanged != null) {
            onSelectionChanged();
        }

        // Only when the element sits in a draggable panel: the offset that brings the element's
        // bounds inside the panel is computed, then the panel either springs there with strength
        // 13 or moves by that offset at once, depending on its drag effect.
        UIDragPanelContents elementPanel = s.GetComponent<UIDragPanelContents>();
        if (elementPanel != null && elementPanel.draggablePanel != null) {

            UIDraggablePanel p = elementPanel.draggablePanel;
            UIPanel panel = p.GetComponent<UIPanel>();
            Bounds elementBounds = NGUIMath.CalculateRelativeWidgetBounds(panel.transform, s.transform);
            Vector3 constraint = panel.CalculateConstrainOffset(elementBounds.min, elementBounds.max);

            if (p.dragEffect == UIDraggablePanel.DragEffect.MomentumAndSpring) {
                SpringPanel.Begin(panel.gameObject, panel.transform.localPosition + constraint, 13f);
            }
            else {
                p.MoveRelative(constraint);
            }
        }
    }

    void Awake() {
        Initialize();
    }

    /// <summary>
    /// Runs once, because a non-null list marks setup as done, so Awake, GetElements and
    /// SetSelected can all call it without rebuilding the list.
    /// </summary>
    void Initialize() {
        if (elements != null)
            return;
        elements = new List<ASListElement>();
        // Inactive children are found too, then filtered by activeSelf, so an element whose own
        // GameObject is active joins even when a parent is inactive.
        ASListElement[] bits = GetComponentsInChildren<ASListElement>(true);

        foreach (ASListElement e in bits) {
            if (e.gameObject.activeSelf)
                elements.Add(e);
        }
        foreach(ASListElement e in elements) {
            e.SetList(this);
        }

        bool defaultfound = false;
        // Only the first default-selected element in hierarchy order is used.
        foreach(ASListElement e in elements) {
            if (e.defaultSelected) {
                defaultfound = true;
                OnListSelect(e);
                break;
            }
        }
        // With no default and at least one element, the first element is picked; an empty list
        // leaves the selection null.
        if (!NoneOnSelectedAllowed) {
            if (!defaultfound && elements.Count > 0) {
                OnListSelect(elements[0]);
            }
        }
        else {
            foreach(ASListElement e in elements) {
                e.Deselect();
            }
        }
    }

	// Use this for initialization
	void Start () {
	
	}
	
    /// <summary>
    /// If no identifier matches, the current selection stays and no event fires.
    /// </summary>
    public void SetSelected(string identifier) {
        Initialize();
        foreach (ASListElement e in elements) {
            if (e.Identifier == identifier) {
                OnListSelect(e);
                break;
            }
        }
    }

	// Update is called once per frame
	void Update () {
	
	}
}
