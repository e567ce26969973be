/*
 * Registers each object it is attached to in one of two static lists shared by all instances,
 * danger targets or interest targets, chosen by isDangerous when Start runs. The other fields are
 * per-object tuning values for whatever code reads those lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetDesirability : MonoBehaviour
{
    [Header("Major desirability properties")]
    [Tooltip("How dangerous or interesting this object appears to AI")]
    public float desireFactor = 1f;
    [Tooltip("Maximum distance where AIs react to object")]
    [Range(0.001f, 100f)]
    public float rangeOfInfluence = 3.0f;
    [Tooltip("Target prevents AI from approaching")]
    public bool isDangerous = false;
    [Range(0, 6)]
    public int targetSize = 2;

    [Header("Minor properties")]
    [Tooltip("A TargetDesirability attatched to the player")]
    public bool isPlayerDesirability = false;
    public bool isProjectile = false;
    [Tooltip("AI will pursue more aggresively if further away")]
    public bool inverseDistanceScaling = false;
    public bool noDistanceScaling = false;
    [Tooltip("AI will attempt to travel in opposite direction as well")]
    public bool repelOppositeDirection = false;
    [Tooltip("AI will pursue/be blocked at an angle")]
    public bool desireAtAnAngle;

    [HideInInspector] public static List<TargetDesirability> interestTargets;
    [HideInInspector] public static List<TargetDesirability> dangerTargets;

    [HideInInspector] public int id; //GetInstanceID must be ran in Start()
    [HideInInspector] public float oscillateMaxDistanceBy = 1f;

    void Awake()
    {
        // The lists are created by whichever instance wakes first and, being static, persist
        // across scene loads.
        interestTargets ??= new List<TargetDesirability>();
        dangerTargets ??= new List<TargetDesirability>();
    }

    void OnDestroy()
    {
        // Removing from both lists needs no record of which one holds this instance.
        interestTargets.Remove(this);
        dangerTargets.Remove(this);
    }

    void Start()
    {
        id = gameObject.GetInstanceID();
        DelegateAttractType();
    }

    protected void DelegateAttractType()
    {
        // The list is picked only once, so changing isDangerous later does not move the object.
        if (isDangerous)
            dangerTargets.Add(this);
        else
            interestTargets.Add(this);
    }
}
