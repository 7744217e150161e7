/*
 * On every LateUpdate, sets this camera's viewport rect to the screen area that lies between two
 * world transforms as seen by a source camera. It also scales the orthographic size by the rect's
 * height fraction.
 */
using UnityEngine;
 
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
     
    private Camera mCam;    
    public float fullSize = 1f;

    //----start-----
	void Start ()
	{
        mCam = GetComponent<Camera>();
        
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    //-----lateupdate------
	void LateUpdate ()
	{
        if (topLeft != null && bottomRight != null)
        {
            Vector3 topLeftPos = sourceCamera.WorldToScreenPoint(topLeft.position);
            Vector3 bottomRightPos = sourceCamera.WorldToScreenPoint(bottomRight.position);

            // This is a normalized rect, and bottom-right gives the lower y. For example, with a
            // 1000-pixel-tall screen and corners at y 700 and 300, the height is 0.4, so the
            // orthographic size becomes 0.4 times fullSize.
            Rect rect = new Rect
            (
                topLeftPos.x / Screen.width,
                bottomRightPos.y / Screen.height,
                (bottomRightPos.x - topLeftPos.x) / Screen.width,
                (topLeftPos.y - bottomRightPos.y) / Screen.height
            );
            float osizeHeight = fullSize * rect.height;

            if (rect != mCam.rect)
            {
                mCam.rect = rect;
            }
            if (mCam.orthographicSize != osizeHeight)
            {
                mCam.orthographicSize = osizeHeight;
            }
        }
	} 
	     
}
