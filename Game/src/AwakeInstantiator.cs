/*
 * Creates one copy of each object in ToBeInstantiated, in list order, at scene root when this
 * object awakes.
 */
using System.Collections.Generic;
using UnityEngine;

public class AwakeInstantiator : MonoBehaviour
{
    public List<GameObject> ToBeInstantiated;

    void Awake()
    {
        foreach (GameObject  go in ToBeInstantiated)  
            Instantiate ( go );  
    }

    // Update is called once per frame
    void Update()
    {
    }
};
