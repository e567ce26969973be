using System.Collections.Generic;
using UnityEngine;
using System.Linq;

// This AI is tied to specifically to the enemy class, in case
// that wasn't clear from the name
[RequireComponent(typeof(Character))]
public class AiMovement: MonoBehaviour
{
    public bool willWander;

    [Header("Player aversion settigns")]
    [Tooltip("AI will try to stay at least this far away from player")]
    [SerializeField]
    private float _playerAversionDistance = 3;
    /// <summary>
    /// The getter returns the squared distance so it can be compared with sqrMagnitude directly,
    /// while the setter takes the plain distance. A distance of 3 reads back as 9.
    /// </summary>
    public float playerAversionDistance {
        get => Mathf.Pow(_playerAversionDistance, 2);
        set => _playerAversionDistance = value;
    }


    [Header("Control jitteriness")]
    [Tooltip("\"Frames\" before AI executes its movement. Higher values reduce jittering but decrease responsiveness")]
    public float frameGapPerMovement;

    private float _angleBetweenDirections;
    private Enemy _myEnemy;
    private TargetDesirability _myDesirability;

    // Control jittering
    private readonly int directionsConsidered = 12;
    private int _maxDirectionShift = 1;
    private int _lastDirection;

    [HideInInspector] 
    public float seed;
    private float _noise;
    private readonly float _tau = 2 * Mathf.PI;

    private Vector2 _previousMovement = Vector2.zero;
    private Vector2[] _directionArr;
    private float[] _interestMap;
    private float[] _dangerMap;
    private AiState state = AiState.Hunt;

    private bool _startHasRun;
    private PlayerController _playerController;

    private float[] _lastInterestMap;
    private float[] _lastDangerMap;

    // Control jittering
    private float _timeUntilNextDirChange;

    // Hasty optimization
    private List<TargetDesirability> _personalInterest;
    private List<TargetDesirability> _personalDanger;


    private void Start()
    {
        seed = Random.Range(1f, 10000000f);
        // This is the gap between neighbouring directions: 2π / 12 ≈ 0.524 rad, or 30°.
        _angleBetweenDirections = _tau / directionsConsidered;
        _myEnemy = GetComponent<Enemy>();
        _playerController = PlayerController.Instance;

        _myDesirability = _myEnemy.characterDesirability;

        StartAssignment();
        _startHasRun = true;
    }

    private void OnValidate()
    {
        // OnValidate also runs in the editor before Start. Rebuilding only after Start resizes the
        // arrays to directionsConsidered, which also wipes the smoothing history.
        if (_startHasRun)
            StartAssignment();
    }

    private void StartAssignment()
    {
        _interestMap = new float[directionsConsidered];
        _dangerMap = new float[directionsConsidered];
        _lastInterestMap = new float[directionsConsidered];
        _lastDangerMap = new float[directionsConsidered];
        _personalDanger = new List<TargetDesirability>();
        _personalInterest = new List<TargetDesirability>();

        _directionArr = new Vector2[directionsConsidered];
        for (var i = 0; i < directionsConsidered; i++)
        {
            // Direction i points at i × 30°, counterclockwise from +x. Index 0 is (1, 0), index 3
            // is (0, 1) and index 6 is (-1, 0).
            _directionArr[i] = new Vector2(Mathf.Cos((float)i / directionsConsidered * _tau), Mathf.Sin((float)i / directionsConsidered * _tau));
        }
    }

    private void HastyOptimization()
    {
        _personalDanger.Clear();
        _personalInterest.Clear();

        foreach (var dangerTarget in TargetDesirability.dangerTargets)
        {
            // Only targets within 25 units are considered at all, whatever their rangeOfInfluence.
            // The check compares squared values, so 625.
            if(dangerTarget.isActiveAndEnabled && (dangerTarget.transform.position - transform.position).sqrMagnitude < 25 * 25)
                _personalDanger.Add(dangerTarget);
        }
        foreach (var interestTarget in TargetDesirability.interestTargets)
        {
            if(interestTarget.isActiveAndEnabled && (interestTarget.transform.position - transform.position).sqrMagnitude < 25 * 25)
                _personalInterest.Add(interestTarget);
        }
    }

    public Vector2 GetAiMovement(Vector2 basePosition, bool wander)
    {
        HastyOptimization();
        
        // This is reset on every call. A nearby avoided projectile raises it for this call only,
        // which lets the AI turn instantly.
        _maxDirectionShift = 1;

        // Every call recalculates the AI's state.
        UpdateState(AiState.LetAiDecide);

        RunStandardWeights(basePosition, wander);

        // Weights of both current frame and last frame are averaged,
        // further smoothing the interpolation
        var tempArray = _lastInterestMap;
        // AverageArrays writes into its first argument, so _lastInterestMap ends up aliasing the
        // averaged map, not the raw one. Each frame's result is (raw + previous result) / 2, which
        // decays exponentially: a weight of 1 seen once reads 0.5, then 0.25, then 0.125.
        _lastInterestMap = _interestMap;
        _interestMap = AverageArrays(_interestMap, tempArray);

        tempArray = _lastDangerMap;
        _lastDangerMap = _dangerMap;
        _dangerMap = AverageArrays(_dangerMap, tempArray);

        var newMvmt = ChooseMovementFromMaps(_interestMap, _dangerMap);
        DrawWeightLines(_interestMap, basePosition, Color.green);
        DrawWeightLines(_dangerMap, basePosition, Color.red);
        
        // Fresh arrays are needed here because the _last maps now alias the old ones, and clearing
        // those in place would erase the history.
        _interestMap = new float[directionsConsidered];
        _dangerMap = new float[directionsConsidered];

        // The chosen direction is a unit vector, so this is the displacement for one fixed step at
        // moveSpeed units per second.
        return newMvmt * Time.fixedDeltaTime * _myEnemy.moveSpeed;
    }

    // Sets AI state logic, which will determine how rest of the AI code will behave
    public void UpdateState(AiState paramState)
    {
        // LetAiDecide: AI will recieve context-dependent predetermined state.
        // For example: if the player is too close, AI will be in "strafe" mode
        if (paramState == AiState.LetAiDecide)
        {
        	// This is hysteresis: inside the aversion distance the AI strafes, past 1.5 times the
        	// squared distance it hunts, and in between it keeps its previous state. With a
        	// distance of 3, strafing starts inside 3 units and hunting resumes past about 3.67
        	// units (√13.5).
        	float playerDistanceSqr = GetDistance(_playerController.transform.position, transform.position).sqrMagnitude;
        	
            if(playerDistanceSqr < playerAversionDistance)
            {
                state = AiState.Strafe;
            }
            else if(playerDistanceSqr > playerAversionDistance * 1.5f)
            {
                state = AiState.Hunt;
            }
        }
        else
        {
            state = paramState;
        }
    }

    protected void RunStandardWeights(Vector2 basePosition, bool wander)
    {
        foreach (var target in _personalDanger)
        {
            // Danger targets never get the wander flag, so wandering does not scramble avoidance.
            UpdateInterestMap(_dangerMap, basePosition, target, false);
        }
        foreach (var target in _personalInterest)
        {
            UpdateInterestMap(_interestMap, basePosition, target, wander);
        }
    }

    private float[] AverageArrays(float[] arr1, float[] arr2)
    {
        // This modifies arr1 in place and returns it. arr2 must be at least as long.
        for (var i = 0; i < arr1.Length; i++)
        {
            arr1[i] = (arr1[i] + arr2[i]) / 2;
        }
        return arr1;
    }
    
    // Weighs a target's influence on this AI's movement in the direction
    // offset by dirOffset from the direction towards the target (dir)

    // magSqr is the square of the distance between this AI and the target.
        // This is used to prevent unnecessary magnitute calculations
    // desireScaling is an extra multiplier for the result
    // targetStats is a reference to the target's desirability object
    private float IntensityScaler(float magSqr, int dirOffset, float desireScaling, TargetDesirability targetStats, int dir)
    {
        // For early return, first calculate base desireFactor multipliers
        float distanceFactor = 1;
        // UpdateInterestMap skips targets beyond rangeOfInfluence, so the default factor stays
        // within [0, 1]; with a range of 10 and a distance of 4 it is 0.6. The inverse variant
        // grows from 0 at the target to 1 at the edge of the range.
        if (targetStats.inverseDistanceScaling)
            distanceFactor = Mathf.Sqrt(magSqr) / targetStats.rangeOfInfluence;
        else if (targetStats.noDistanceScaling)
            distanceFactor = 1;
        else
            // By default, scaling by distance has negative linear relationship. 
            // Point when influence * distanceFactor = 0 can be considered "range of influence" for target
            distanceFactor = 1 - Mathf.Sqrt(magSqr) / targetStats.rangeOfInfluence;

        
        float angularFactor; // "how much desireability changes depending on angle?"
        // Dot product between the direction towards the target and the offset direction being weighted
        float angle = Vector2.Dot(_directionArr[dir], _directionArr[ClampIndex(dir, dirOffset)]);

        // Both vectors are unit directions, so the dot product is cos(offset × 30°): 1, about
        // 0.87, 0.5 and 0 for offsets 0 to 3. With desireAtAnAngle these give factors of 0.6,
        // about 0.73, 0.9 and 0.4, so offset 2 scores highest.
        if (targetStats.desireAtAnAngle)
        {
            // Directions whose dot product is closest to 0.6 are favoured
            angularFactor = 1 - Mathf.Abs(angle - 0.6f);
        }
        else
        {
            // Directions are weighted by how well they align with the target direction
            angle += 0.1f;
            // The 0.1 bias gives 1.1 straight at the target and 0.1, rather than 0, at a right
            // angle.
            angularFactor = Mathf.Abs(angle);
        }

        return targetStats.desireFactor * distanceFactor * angularFactor * desireScaling;
    }

    // Returns the index of the considered direction that best aligns with the given vector
    private int GetVectorDirection(Vector2 vec, float magSqr, bool dangerous)
    {
        // Starting at 0 means only directions with a positive dot product can win. A zero vector,
        // such as a target at the AI's own position, returns index 0.
        float bestDotProduct = 0;
        var dirIndex = 0;

      
        for (var i = 0; i < _directionArr.Length; i++)
        {
            // How well does this direction align with the vector towards the target?
            var dot = Vector2.Dot(vec, _directionArr[i]);
            
            if (dot > bestDotProduct)
            {
                bestDotProduct = dot;
                dirIndex = i;
            }
        }
        return dirIndex;
    }

    private Vector2 GetDistance(Vector2 from, Vector2 to)
    {
        return to - from;
    }

    // Among the directions with the lowest danger, chooses the one
    // with the highest interest
    private Vector2 ChooseMovementFromMaps(float[] intMap, float[] danMap)
    {
        // This uses exact float equality, so only directions tied at the minimum danger qualify,
        // and ties in interest keep the lowest index.
        var minDanger = danMap.Min();
        // Only strictly positive interest selects a direction. If none qualifies, index 0 is kept
        // regardless of its danger.
        float maxInterest = 0;
        var chosenDirection = 0;

        for (var i = 0; i < danMap.Length; i++)
        {
            if (danMap[i] == minDanger && intMap[i] > maxInterest)
            {
                maxInterest = intMap[i];
                chosenDirection = i;
            }
        }
        
        // Handles jitteriness
        if(Time.time > _timeUntilNextDirChange)
        {
            // This gives a signed step count from the last direction, from -6 to 5. For example,
            // last 11 and chosen 1 gives ((1 - 11 + 6) mod 12) - 6 = 2, two steps counterclockwise
            // across the wrap. An exact reversal gives -6.
            var dirChange = ClampIndex(chosenDirection - _lastDirection, directionsConsidered / 2) - directionsConsidered / 2;
            // Turning is normally capped at one 30° step per decision. When _maxDirectionShift
            // equals directionsConsidered, nothing exceeds it and the AI snaps to the new
            // direction.
            if(Mathf.Abs(dirChange) > _maxDirectionShift)
            {
                // Instead of directly snapping to new angle value, ai turns gradually.
                chosenDirection = ClampIndex(_lastDirection, (int)Mathf.Sign(dirChange));
            }
            _lastDirection = chosenDirection;

            // A new direction is decided at most once per frameGapPerMovement fixed steps, and the
            // previous direction is repeated in between.
            _timeUntilNextDirChange = Time.time + Time.fixedDeltaTime * frameGapPerMovement;
        }
        else
        {
            chosenDirection = _lastDirection;
        }
        
        // The result is always one of the unit directions, never a zero vector.
        return _directionArr[chosenDirection];
    }

    private void UpdateInterestMap(float[] map, Vector2 myPos, TargetDesirability targetStats, bool wander)
    {
        // Ignore this AI's own desirability
        if (_myDesirability.id == targetStats.id)
            return;

        Vector2 distance = GetDistance(myPos, targetStats.transform.position);
        // Stores the square of distance between this AI and the target
        var magSqr = distance.sqrMagnitude;

        // Return distance check
        if (magSqr > Mathf.Pow(targetStats.rangeOfInfluence, 2))
            return;

        var dirIdx = GetVectorDirection(distance, magSqr, targetStats.isDangerous);

        if (targetStats.isProjectile)
        {
            // Projectile avoidance is toggled per enemy through avoidsProjectiles
            if (_myEnemy.avoidsProjectiles == false)
            {
                return;
            }
            else
            {
                // This lets the current call turn straight to any direction instead of one step at
                // a time.
                _maxDirectionShift = directionsConsidered;
            }
        }

        if (wander)
        {
            // The target's direction is replaced with a random one, but its distance-based
            // strength is kept.
            dirIdx = Random.Range(0, directionsConsidered - 1);
        }
        else if (targetStats.repelOppositeDirection)
        {
            // Offsetting by half the circle (180°) puts the influence on the opposite side.
            dirIdx = ClampIndex(dirIdx, directionsConsidered / 2);
        }
        
        // if the target is "safe"
        if (!targetStats.isDangerous)
        {
            InterestMapHandler(map, dirIdx, magSqr, targetStats, true);
            return;
        }

        // if the target is "dangerous"
        DangerMapHandler(map, dirIdx, magSqr, targetStats);
    }

    private void InterestMapHandler(float[] map, int dir, float magSqr, TargetDesirability targetStats, bool recurseUnlocked)
    {
        // If player is being kept a distance from,
        // weigh the directions a quarter circle to each side to circle around the player
        if(targetStats.isPlayerDesirability && state == AiState.Strafe && recurseUnlocked)
        {
            // ±3 steps is ±90°. Passing false stops the recursion, so each side gets one ordinary
            // spread.
            InterestMapHandler(_interestMap, ClampIndex(dir, directionsConsidered / 4), magSqr, targetStats, false);
            InterestMapHandler(_interestMap, ClampIndex(dir, -directionsConsidered / 4), magSqr, targetStats, false);
            return;
        }
        
        // Leads to wider influence by also weighing the neighbouring directions

        map[dir] += IntensityScaler(magSqr, 0, 1, targetStats, dir);

        // Influence spreads over targetSize neighbours on each side, so a targetSize of 2 touches
        // five directions. From 6 upward the left and right indices wrap onto each other and add
        // twice.
        for (var i = 1; i <= targetStats.targetSize; i++)
        {
            var idxLeft = ClampIndex(dir, i);
            var idxRight = ClampIndex(dir, -i);
            map[idxLeft] += IntensityScaler(magSqr, i, 1, targetStats, dir);
            map[idxRight] += IntensityScaler(magSqr, -i, 1, targetStats, dir);
        }
    }

    private void DangerMapHandler(float[] map, int dir, float magSqr, TargetDesirability targetStats)
    {
        var maxRelevantAngle = GetMaximumRelevantAngle(magSqr);
        map[dir] += IntensityScaler(magSqr, 0, 1, targetStats, dir);
       
        for (var i = 1; i <= targetStats.targetSize; i++)
        {
            // Neighbours outside the target's angular width are left out. At distance 1 the width
            // is about 53°, so offset 1 (30°) is weighted and offset 2 is not; at distance 2
            // (about 28°) only the centre is. Because the angle grows with i, every later i is
            // skipped as well.
            if(_angleBetweenDirections * i > maxRelevantAngle)
                continue;
            
            var idxLeft = ClampIndex(dir, i);
            var idxRight = ClampIndex(dir, -i);
            map[idxLeft] += IntensityScaler(magSqr, i, 1, targetStats, dir);
            map[idxRight] += IntensityScaler(magSqr, -i, 1, targetStats, dir);
        }
    }

    private Vector2 Vector2Average(Vector2 a, Vector2 b)
    {
        return new Vector2((a.x + b.x) / 2, (a.y + b.y) / 2);
    }

    
    private void DrawWeightLines(float[] map, Vector2 myPos, Color color)
    {
        for (var i = 0; i < map.Length; i++)
        {
            // In the Scene view, each line's length equals its direction's weight.
            var v = myPos + map[i] * _directionArr[i];
            Debug.DrawLine(myPos, v, color);
        }
    }

    // Returns index of desired vector starting from initial + offset and
    // cycling around once past either end
    private int ClampIndex(int initial, int offset)
    {
        // C# % keeps the sign of the dividend, so the second % brings negatives back into range
        // for any offset. For example, ClampIndex(0, -1) returns 11.
        return ((initial + offset) % directionsConsidered + directionsConsidered) % directionsConsidered;
    }

    public TargetDesirability GetDesirabilityOfAi()
    {
        return _myDesirability;
    }

    private float GetMaximumRelevantAngle(float magSqr)
    {
        // 2·atan(0.5 / d) is the angular width of a one-unit object at distance d. The 0.001 floor
        // avoids dividing by zero when overlapping and gives about 3.02 rad, nearly a half turn.
        return Mathf.Atan(0.5f / Mathf.Sqrt(Mathf.Max(magSqr, 0.001f))) * 2;
    }
}
