/*
 * Publishes each frame's touches in the static touches array, so other scripts read input the same
 * way on every platform. On Android and iPhone, Update copies Input.touches. Elsewhere it turns
 * the left mouse button into at most one simulated touch whose phase follows the button and whose
 * finger id goes up with each press.
 */
using UnityEngine;

public class MyTouchState : MonoBehaviour {


    /// <summary>
    /// Read-only copy of a touch's finger id, position and phase, also buildable by hand for the
    /// mouse path.
    /// </summary>
    public struct MyTouch {
        public readonly int fingerId;
        public readonly Vector3 position;
        public readonly TouchPhase phase;

        public MyTouch(Touch t) {
            fingerId = t.fingerId;
            position = t.position;
            phase = t.phase;
        }

        public MyTouch(int _fingerid, Vector3 _position, TouchPhase _phase) {
            fingerId = _fingerid;
            position = _position;
            phase = _phase;
        }
    }

    void Awake() {
        touches = new MyTouch[0];
        mSimFingerID = 0;
    }

	// Update is called once per frame
	void Update () {
        // Press, release and hold are tested in that order, so a press frame reports Began, and
        // every held frame reports Moved even if the mouse is still.
        if (Application.platform != RuntimePlatform.Android && Application.platform!= RuntimePlatform.IPhonePlayer) {
            if (Input.GetMouseButtonDown(0)) {
                // A new id per press lets readers tell one click from the next; release and hold
                // frames reuse it.
                ++mSimFingerID;
                MyTouch t = new MyTouch(mSimFingerID, Input.mousePosition, TouchPhase.Began);
                touches = new MyTouch[1];
                touches[0] = t;
            }
            else if (Input.GetMouseButtonUp(0)) {
                MyTouch t = new MyTouch(mSimFingerID, Input.mousePosition, TouchPhase.Ended);
                touches = new MyTouch[1];
                touches[0] = t;
            }
            else if (Input.GetMouseButton(0)) {
                MyTouch t = new MyTouch(mSimFingerID, Input.mousePosition, TouchPhase.Moved);
                touches = new MyTouch[1];
                touches[0] = t;
            }
            else {
                touches = new MyTouch[0];
            }
            
        }
        else {
            touches = new MyTouch[Input.touches.Length];
            for(int i=0; i < touches.Length; ++i) {
                touches[i] = new MyTouch(Input.touches[i]);
            }
        }
	}


    /// <summary>
    /// Replaced by a new array every frame, so a reader keeping the old array still sees that
    /// frame's data.
    /// </summary>
    public static MyTouch[] touches = new MyTouch[0];
    static int mSimFingerID = 0;
 
}
