/*
 * On Awake, scales the object's z by a random factor from 1 to 1.01. If a Rigidbody is present, it
 * freezes the body's z position and x and y rotation, so the body moves only in the xy plane.
 */
using UnityEngine;

[AddComponentMenu("calnevio/RandomizeColliderZ")]
public class RandomizeColliderZ : MonoBehaviour {

	void Awake () {
        Vector3 s = transform.localScale;
        s.z *= Random.value * 0.01f + 1f;
        transform.localScale = s;
        if (GetComponent<Rigidbody>() != null) {
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
        }
	
	}

	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}
}
