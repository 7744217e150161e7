using UnityEngine;
using System;

public static class GuiExtensions {

    /// Elastic version of Horizontal Block method similar to Begin/End
    public static Action<Action> Horizontal = (horizontalBlockActions) => {
        GUILayout.BeginHorizontal();
        horizontalBlockActions();
        GUILayout.EndHorizontal();
    };

    /// Elastic version of Vertical Block method similar to Begin/End
    public static Action<GUIStyle, Action> Vertical = (blockStyle, verticalBlockActions) => {
        // A null style falls back to the default vertical group.
        if (blockStyle == null) GUILayout.BeginVertical(); 
        else GUILayout.BeginVertical(blockStyle);

        verticalBlockActions();
        GUILayout.EndVertical();
    };
}
