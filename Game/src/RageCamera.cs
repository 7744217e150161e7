/*
 * Sets the main camera to sort transparent objects orthographically, once per component, in edit
 * mode too.
 */
using UnityEngine;

[System.Serializable]
[ExecuteInEditMode]
public class RageCamera : MonoBehaviour
{
    [SerializeField] private Camera _cameraMain;
    private bool _started = false;

    public void OnEnable()
    {
        if (_started)
            return;
        _cameraMain = Camera.main;
        _cameraMain.transparencySortMode = TransparencySortMode.Orthographic;
        _started = true;
    }
}
