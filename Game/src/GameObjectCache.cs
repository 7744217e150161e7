/*
 * Pools copies of Prefab. Awake creates CreateCount inactive copies parented under this object.
 * GetGameObject pops one and detaches it to scene root, still inactive, so the caller activates
 * it. ReturnGameObject reparents the object, deactivates it and pushes it back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("calnevio/GameObjectCache")]
public class GameObjectCache : MonoBehaviour {

    public int CreateCount;
    public GameObject Prefab;

    Stack<GameObject> stack;

    /// <summary>
    /// Stack.Pop throws when every pooled object is handed out; the pool holds only what Awake made
    /// plus what was returned.
    /// </summary>
    public GameObject GetGameObject() {
        GameObject go = stack.Pop();
        go.transform.parent = null;
        return go;
    }

    public void ReturnGameObject(GameObject go) {
        go.transform.parent = transform;
        go.SetActive(false);
        stack.Push(go);
    }

    void Awake() {
        stack = new Stack<GameObject>();
        for(int i=0; i<CreateCount; ++i) {
            GameObject go = GameObject.Instantiate(Prefab);
            go.transform.parent = transform;
            stack.Push(go);
            go.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update () {

    }
}
