/*
 * Copies the id from this object's TargetDesirability, then applies DelegateAttractType once at
 * start.
 */
using UnityEngine;

public class SecondaryDesirability : TargetDesirability
{
    void Start()
    {
        id = gameObject.GetComponent<TargetDesirability>().id;
        DelegateAttractType();
    }

    void Update()
    {
        
    }
}
