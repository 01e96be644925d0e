/*
 * Runs the blueberry minigame. Each frame it decides at random whether to fire a blueberry from
 * one of the bonus bucket backs toward a point near the spawn circle. It counts squishes and
 * misses through each berry's events. The minigame ends once misses reach missesUntilGameEnds. The
 * level may then finish only after every berry still on screen is squished or missed.
 */
using UnityEngine;

public class BlueberryGameManager : MonoBehaviour 
{
    public float minigameDuration;
    private float _timeInMinigame = 0;
    private bool  _isMinigameComplete = false;

    public GameObject blueberryPrefab;

    public int        missesUntilGameEnds = 3;
    public GameObject spawnCircle;

    public float averageTimeToBlueberrySpawnMin;
    public float averageTimeToBlueberrySpawnMax;

    public int   pointsPerInteraction = 1000;
    public float fadeTime;

    public float  minBlueberryScale;
    public float  maxBlueberryScale;

    public float minShootSpeed;
    public float maxShootSpeed;

    public float targetRadius;

    [HideInInspector] public EffectManager effectManager;
    private float _timeSinceBlueberrySpawn = 0;
    private int _squishedCount = 0;
    private int _missedCount = 0;
    private int _blueberriesOnScreen = 0;
    private bool _playerIsEngaged = false;
    private GameObject[] blueberrySources;

    void Awake()
    {
        // Without initialized Managers, a local EffectManager is added, and the bucket sources and
        // level-complete hook below are never set up.
        effectManager = Managers.InstanceInitialized() ? Managers.effectManager : gameObject.AddComponent<EffectManager>();

        if (Managers.InstanceInitialized())
        {
            BonusBuckets buckets = Managers.objectRegistry.bonusBuckets.GetComponent<BonusBuckets>();
            int count = buckets.backs.Length;
            blueberrySources = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                blueberrySources[i] = buckets.backs[i].gameObject;
            }

            // The spawn circle takes the shooter's x and y but keeps its own z, so berries stay on
            // its depth layer.
            Vector3 spawnerPosition = Managers.objectRegistry.primaryShooter.transform.position;
            spawnerPosition.z = spawnCircle.transform.position.z;
            spawnCircle.transform.position = spawnerPosition;

            Managers.boardManager.AllowLevelToComplete += CanLevelComplete;
        }
    }

    void Update()
    {
        if (_isMinigameComplete)
        {
            return;
        }

        _timeInMinigame += Time.deltaTime;
        // Only misses end the minigame; elapsed time changes nothing but the spawn rate.
        if (_missedCount >= missesUntilGameEnds &&
            !_isMinigameComplete)
        {
            OnMinigameComplete();
        }
        else
        {
            _timeSinceBlueberrySpawn += Time.deltaTime;
            float randomValue = Random.Range(0f,1f);
            // Lerp clamps its fraction to 0..1, so the average moves from the min to the max over
            // minigameDuration and then stays at the max.
            float averageTimeToBlueberrySpawn =
                Mathf.Lerp(averageTimeToBlueberrySpawnMin,
                           averageTimeToBlueberrySpawnMax,
                           _timeInMinigame/minigameDuration);
            // The chance per frame grows linearly with time since the last spawn. For example,
            // with deltaTime 0.02, 1 s since the last spawn and an average of 2, the chance is
            // 0.02*0.5*1/2 = 0.005.
            if (randomValue < (Time.deltaTime * 0.5f) * _timeSinceBlueberrySpawn/(averageTimeToBlueberrySpawn))
            {
                SpawnBlueberry();
                _timeSinceBlueberrySpawn = 0;
            }
        }
    }

    private void OnMinigameComplete()
    {
        _isMinigameComplete = true;
    }

    public bool CanLevelComplete()
    {
        // Berries still falling or fading block completion even after the game is over.
        return _isMinigameComplete &&
               _blueberriesOnScreen == 0;
    }

    public void OnBlueberrySquished(GameObject blueberry)
    {
        _squishedCount++;
        // The on-screen count drops right away, while the object itself is removed later through
        // DestroyBlueberry after fadeTime.
        _blueberriesOnScreen--;
        this.InvokeAsync(fadeTime, () => DestroyBlueberry(blueberry));
        effectManager.PlayParticleEffect(blueberry.GetComponent<Blueberry>().squishEffectPrefab,  blueberry.transform.position, null, blueberry.transform);
        // The berry moves 0.2 along z, and its collider and UI item are disabled so it can't be
        // pressed or counted again while it fades.
        blueberry.transform.position += new Vector3(0,0,0.2f);
        blueberry.collider.enabled = false;
        blueberry.GetComponent<tk2dUIItem>().enabled = false;
        this._playerIsEngaged = true;
        Managers.scoreManager.AddMinigamePoints(pointsPerInteraction);
    }

    public void OnBlueberryMissed(GameObject blueberry)
    {
        _blueberriesOnScreen--;
        _missedCount++;
    }

    /// <summary>
    /// Fades the sprite over 0.5 s and destroys the object 1 s later. A squished berry is therefore
    /// gone about fadeTime + 1 s after the press.
    /// </summary>
    public void DestroyBlueberry(GameObject blueberry)
    {
        EffectManager.FadeSprite(blueberry.GetComponent<tk2dSprite>(), 0.5f, false);
        this.InvokeAsync(1f, () => Destroy(blueberry));
    }


    private void SpawnBlueberry()
    {
        _blueberriesOnScreen++;

        GameObject blueberry = Instantiate(blueberryPrefab) as GameObject;

        Vector3 sourcePosition = GetSourcePosition();
        // The z from the source is replaced by the spawn circle's z.
        sourcePosition.z = spawnCircle.transform.position.z;
        blueberry.transform.position = sourcePosition;
        blueberry.transform.parent = spawnCircle.transform;

        float blueberryScale = Random.Range(minBlueberryScale,  maxBlueberryScale);
        blueberry.transform.localScale = Vector3.one * blueberryScale;

        // The berry grows from zero to the random scale chosen above over half a second.
        iTween.ScaleFrom(blueberry, Vector3.zero, 0.5f);

        blueberry.GetComponent<Blueberry>().OnBlueberrySquished += OnBlueberrySquished;
        blueberry.GetComponent<Blueberry>().OnBlueberryMissed += OnBlueberryMissed;
        blueberry.GetComponent<Blueberry>().manager = this;

        float shootSpeed = Random.Range(minShootSpeed, maxShootSpeed);
        Vector3 targetPosition = GetTargetPosition(sourcePosition);
        // The speed is random, but the direction always points from the berry toward the chosen
        // target.
        blueberry.rigidbody.velocity = shootSpeed * (targetPosition - blueberry.transform.position).normalized;
        blueberry.rigidbody.angularVelocity = new Vector3(0,0,Random.Range(-1f,1f));
    }

    private Vector3 GetSourcePosition()
    {
        // The int overload of Random.Range excludes its maximum, so every index from 0 to Length-1
        // can be picked.
        int selection = Random.Range(0, blueberrySources.Length);
        Vector3 sourcePosition = blueberrySources[selection].transform.position +
                                 new Vector3(0,0,Random.Range(-0.02f,0.02f));
        return sourcePosition;
    }

    private Vector3 GetTargetPosition(Vector3 sourcePosition)
    {
        float radius = this.targetRadius;
        // The offset is a random point inside a disk of targetRadius and moves only x and y.
        Vector2 randomOffset = UnityEngine.Random.insideUnitCircle * radius;

        // calculate target position
        Vector3 targetPosition = spawnCircle.transform.position;
        targetPosition.x = sourcePosition.x;
        targetPosition = targetPosition + (Vector3)randomOffset;

        Vector3 viewportTargetPosition = Camera.main.WorldToViewportPoint(targetPosition);

        // A target off the left or right edge of the main camera's view is clamped to that edge.
        if (viewportTargetPosition.x < 0)
        {
            targetPosition.x = Camera.main.ViewportToWorldPoint(Vector3.zero).x;
        }
        else if (viewportTargetPosition.x > 1)
        {
            targetPosition.x = Camera.main.ViewportToWorldPoint(Vector3.one).x;
        }

        // Halving x pulls the target toward world x 0. For example, a source at x 6 with no offset
        // gives a target x of 3.
        targetPosition.x *= 0.5f;

        return targetPosition;
    }
}
