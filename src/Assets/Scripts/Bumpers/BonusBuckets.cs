/*
 * Runs the fever bonus buckets. Bumper x positions split the area below a cutoff into buckets, and
 * each frame the first ball to drop below the cutoff is scored by the bucket it falls into,
 * reported to listeners, added to fever points and finished. Start caches the sorted bumper
 * positions, wraps the backs and hides the object. Activate shows it, writes the labels and tweens
 * it in, and the bumpers get their neighbouring backs only when that tween completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BonusBuckets : MonoBehaviour {
    
    public delegate void BallEvent(Ball ball, int points);

    /// <summary>
    /// Receives the ball and its points; points is 0 when the ball misses every bucket outside
    /// UltraExtreme mode.
    /// </summary>
    public event BallEvent OnBallEntersBucket;

    public int UltraExtremeBonus = 50000;
    public int UltraExtremeBonusEggObjective = 50000;

    public GameObject[] backs;
    public float blastPopupAmount;
    public float blastPopupTime;

    /// <summary>
    /// Indexed by bucket, where bucket j is the gap between sorted bumpers j and j+1, so each table
    /// needs at least one entry per gap and per label.
    /// </summary>
    public int[] BucketBonusPoints = new []{5000, 25000, 50000, 25000, 5000};
    public int[] BucketBonusPointsEggObjective = new []{5000, 25000, 50000, 25000, 5000};
    
    public float effectZOffset = -1;

    public BonusBucketBumper[] bumpers;
    public tk2dTextMesh[] bucketTextMeshes;
    
    // A ball that passes below this Y coordinate has entered a bucket.
    public GameObject verticalCutoff;
    
    /// <summary>
    /// Resting y recorded in Activate; the intro tween ends by snapping back to it.
    /// </summary>
    private float _bucketsOriginalY;

    // The vertical position of the buckets.
    private float _bucketYPosition = float.MinValue;
    /// <summary>
    /// Sorted ascending in Start, so bucket j covers [x_j, x_j+1) whatever the order of the bumpers
    /// array.
    /// </summary>
    private List<float> _bumperXPositions = new List<float>();
    private List<BonusBucketBack> _bonusBucketBacks;
    
    private void Start()
    {
        int bumperCount = bumpers.Length;
        for(int i = 0; i < bumperCount; ++i)
        {
            Transform bumperTransform = bumpers[i].transform;
            _bumperXPositions.Add(bumperTransform.position.x);
        }
        _bumperXPositions.Sort();

        // Set up bonus buckets
        int bonusBucketBackCount = backs.Length;
        _bonusBucketBacks = new List<BonusBucketBack>(bonusBucketBackCount);
        for(int i = 0; i < bonusBucketBackCount; ++i)
        {
            _bonusBucketBacks.Add(new BonusBucketBack(backs[i]));
        }
        
        // The buckets stay hidden until Activate; the positions and backs are already cached by
        // then.
        gameObject.SetActive(false);
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        
        _bucketsOriginalY = transform.position.y;

        // Set out bonus text on the bucket labels
        UpdateBonusText();

        // Until this runs, the cutoff is float.MinValue, so Update never finds a ball below it.
        _bucketYPosition = verticalCutoff.transform.position.y;

        // Animate intro for buckets
        Hashtable parms = new Hashtable();
        // MoveFrom starts the buckets 2 units lower and moves them back to their current y over
        // one second, then calls OnActivateTweenComplete on this object.
        parms.Add("y", transform.position.y - 2.0f);
        parms.Add("space", Space.World);
        parms.Add("time", 1.0f);
        parms.Add("oncomplete", "OnActivateTweenComplete");
        parms.Add("oncompletetarget", gameObject);
        iTween.MoveFrom(gameObject, parms);
    }
    
    public void UpdateBonusText()
    {
        int bucketCount = bucketTextMeshes.Length;
        for(int i = 0; i < bucketCount; ++i)
        {
            int points = GetFeverPointsAt(i);

            tk2dTextMesh bucket = bucketTextMeshes[i];
            bucket.text = ScoreUIController.FormatScoreString(points);
            bucket.Commit();
        }
    }

    private void OnActivateTweenComplete()
    {
        // Restores the exact recorded y once the tween has finished.
        transform.position = new Vector3(transform.position.x,  _bucketsOriginalY, transform.position.z);

        // Start bumpers up
        int bonusBucketBackCount = _bonusBucketBacks.Count;
        int bumpersCount = bumpers.Length;
        for(int i = 0; i < bumpersCount; ++i)
        {
            BonusBucketBumper bumper = bumpers[i];
            
            // Bumper i sits between back i-1 and back i; for example, with 6 bumpers and 5 backs,
            // bumper 0 has no left back and bumper 5 has no right back. This pairing follows array
            // order, not sorted x.
            BonusBucketBack leftBack = i > 0              ? _bonusBucketBacks[i - 1] : null;
            BonusBucketBack rightBack = i < bonusBucketBackCount ? _bonusBucketBacks[i]     : null;
            
            bumper.Init(leftBack, rightBack);
        }
    }

    private void Update () 
    {
        List<Ball> balls = Managers.boardManager.GetBallList();
        int ballCount = balls.Count;
        for(int i = 0; i < ballCount; ++i)
        {
            Ball ball = balls[i];

            Vector3 ballPosition = ball.transform.position;
            // Because of the break below, only one ball below the cutoff is handled per frame; any
            // others wait for later frames.
            bool beyondCutoff = ballPosition.y < _bucketYPosition;
            if(beyondCutoff == true)
            {
                int points = 0;
                int bucketIndex = -1;
                int bumperXPositionsCount = _bumperXPositions.Count;
                // Finds the gap that holds the ball's x; for example, sorted positions -4, -2, 0,
                // 2, 4, 6 with x = 1 give index 2. A ball left of the first bumper, or at or past
                // the last one, keeps -1.
                for(int j = 0; j < bumperXPositionsCount - 1; ++j)
                {
                    if (ballPosition.x >= _bumperXPositions[j] && ballPosition.x < _bumperXPositions[j + 1])
                    {
                        bucketIndex = j;
                    }
                }

                // A ball outside every bucket scores 0, except in UltraExtreme, where the flat
                // bonus applies whatever the index.
                if(bucketIndex != -1 || Managers.feverManager.feverMode == FeverManager.Mode.UltraExtreme)
                {
                    points = GetFeverPointsAt(bucketIndex);
                }
                
                // Telemetry
                MetricsManager.telemetry_bbp = points;

                TriggerVisualsForBucket(bucketIndex, Managers.feverManager.feverMode == FeverManager.Mode.UltraExtreme);
                
                if(OnBallEntersBucket != null)
                {
                    OnBallEntersBucket(ball.GetComponent<Ball>(), points);
                }
                
                Managers.scoreManager.AddFeverPoints(points);
                
                // The ball is finished even when it scored nothing.
                Managers.boardManager.BallFinished(ball);
                break;
            }
        }
	}
    
    /// <summary>
    /// UltraExtreme ignores the index, so -1 is accepted there; otherwise the index selects from
    /// the style's table, for example index 2 gives 50000 with the default arrays.
    /// </summary>
    int GetFeverPointsAt(int bucketIndex)
    {
        int points = 0;
        if(Managers.feverManager.feverMode == FeverManager.Mode.UltraExtreme)
        {
            if(Managers.feverManager.feverStyle == FeverManager.Style.EggOrThingObjective)
            {
                points = UltraExtremeBonusEggObjective;
            }
            else
            {
                points = UltraExtremeBonus;
            }
        }
        else if(Managers.feverManager.feverStyle == FeverManager.Style.EggOrThingObjective)
        {
            points = BucketBonusPointsEggObjective[bucketIndex];
        }
        else
        {
            points = BucketBonusPoints[bucketIndex];
        }
        return points;
    }

    private void TriggerVisualsForBucket(int bucketIndex, bool isUltraExtreme = false)
    {
        // A ball outside every bucket triggers no visuals, even in UltraExtreme.
        if(bucketIndex == -1)
        {
            return;
        }

        GameObject backObject = GetBackObjectForIndex(bucketIndex);
        Vector3 haloPosition = backObject.transform.position;

        // Fireworks appear half a second later at the back's x, the bumpers' height and the back's
        // z plus effectZOffset; the back position is captured before the delay.
        this.InvokeAsync(0.5f, () =>
        {
            Vector3 fireWorksPosition = new Vector3(haloPosition.x, bumpers[0].transform.position.y, haloPosition.z + effectZOffset);
            GameObject fireWorksInstance = Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.FeverFireworksEffect, fireWorksPosition);

            // For some reason the firework prefab is always rendering on a rotation of 90, 0, 0 (baking mistake?)
            // We need the start value to be 0, 0, 0 so we need the instance to be the same as what it used to be before code did anything, which is what the source prefab is
            GameObject sourcePrefab = Managers.objectPoolManager.pools[(int)ObjectPoolManager.PoolType.FeverFireworksEffect].prefab;
            fireWorksInstance.transform.localRotation = sourcePrefab.transform.localRotation;
        });
    }
    
    GameObject GetBackObjectForIndex(int bucketIndex)
    {
        // Find the nearest mid-point between the two bumper positions that define the given bucket index.
        // We'll use that value to match a mid offset of the LabelBack from the fever buckets, enabling us
        // to know which mid offset is tied to a particular bucket.
        float xPositionLeft = _bumperXPositions[bucketIndex];
        float xPositionRight = _bumperXPositions[bucketIndex + 1];
        // For example, bumpers at 0 and 2 give a centre of 1, and the back whose x is closest to 1
        // is returned; on a tie the earlier back wins, and null comes back only when there are no
        // backs.
        float bucketCenterPosition = (xPositionLeft + xPositionRight) / 2.0f;

        int indexWithNearestPosition = -1;
        float nearestPositionDelta = float.MaxValue;
        int backsLength = backs.Length;
        for (int i = 0; i < backsLength; ++i)
        {
            Transform backTransform = backs[i].transform;
            float absoluteXDelta = Mathf.Abs(backTransform.position.x - bucketCenterPosition);
            if (absoluteXDelta < nearestPositionDelta)
            {
                indexWithNearestPosition = i;
                nearestPositionDelta = absoluteXDelta;
            }
        }

        if (indexWithNearestPosition == -1)
        {
            return null;
        }
        
        return backs[indexWithNearestPosition];
    }
}
