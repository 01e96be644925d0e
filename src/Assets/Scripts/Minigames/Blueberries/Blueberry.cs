/*
 * Each spawned blueberry reports to its manager through two events. It raises OnBlueberryMissed
 * and destroys itself once it falls below y -12. On its first press it plays the squish animation,
 * freezes its physics and raises OnBlueberrySquished.
 */
using UnityEngine;

public class Blueberry : MonoBehaviour 
{
    const string SQUISHED_ANIMATION = "squished";

    public delegate void GameObjectEvent(GameObject blueberry);
    public event GameObjectEvent OnBlueberrySquished;
    public event GameObjectEvent OnBlueberryMissed;

    public GameObject squishEffectPrefab;
    private tk2dUIItem uiItem;
    [HideInInspector] public BlueberryGameManager manager;

    /// <summary>
    /// The handler is added whenever the object is enabled and removed on disable or on the first
    /// press, so only one press per enable is handled.
    /// </summary>
    void OnEnable()
    {
        uiItem = GetComponent<tk2dUIItem>();
        uiItem.OnDown += ButtonDown;
    }

    void Update()
    {
        // A squished berry is kinematic, so it stops falling and normally never reaches this
        // check.
        if (transform.position.y < -12)
        {
            if (OnBlueberryMissed != null)
            {
                OnBlueberryMissed(gameObject);
            }
            Destroy(gameObject);
        }
    }

    private void ButtonDown()
    {
        uiItem.OnDown -= ButtonDown;
        GetComponent<tk2dSpriteAnimator>().Play(SQUISHED_ANIMATION);

        // stop physics reaction
        rigidbody.isKinematic = true;

        if (OnBlueberrySquished != null)
        {
            OnBlueberrySquished(gameObject);
        }
    }

    void OnDisable()
    {
        uiItem.OnDown -= ButtonDown;
    }
}
