/*
 * Shows the life hearts, the life count and the time until the next life. On the map, updates come
 * from the UI controller's OnUpdateUI event; without a map manager, a coroutine updates every
 * UpdateDelay seconds. A rise in lives plays a particle effect on the newest filled heart. The
 * buttons open the life bank and, on the map only, Facebook login.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MetaMapLifeUI : MonoBehaviour 
{
    /// <summary>
    /// Seconds between updates of the coroutine used when there is no map manager.
    /// </summary>
    private const float UpdateDelay = 0.5f;
    private const string LIFEBANK_TAP_TELEMETRY_LOCATION = "LIFEBANK_TAP";

    public List<GameObject> emptyLifeHearts;
    public List<GameObject> filledLifeHearts;
    public GameObject facebookButton;
    public UILabel lifeTimerText;
    public UILabel lifeCountText;
    public GameObject extraLifeEffectPrefab;
    /// <summary>
    /// Render queue given to every renderer of the extra life effect.
    /// </summary>
    public int extraLifeEffectRenderQueue = 3010;

    /// <summary>
    /// -1 until Start; compared with the current count to detect a gained life.
    /// </summary>
    private int _currentLifeCount = -1;
    private MetaMapUIController _metaMapUIController;

    void Start()
    {
        // Seeded here so the first OnUpdateUI does not play the effect for lives already held.
        _currentLifeCount = LifeManager.instance.GetLifeCount();
        if (MetaMapManager.instance != null)
        {
            _metaMapUIController = MetaMapManager.instance.uiController;
            _metaMapUIController.OnUpdateUI += OnUpdateUI;
        }
        else
        {
            // Without a map manager, updates come from a coroutine that loops every UpdateDelay
            // seconds.
            SetupIndependentUpdateCoroutine();
        }

        if (facebookButton != null)
        {
            SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;
            // Also hidden when there is no UI controller, since OnFacebookButtonRelease then does
            // nothing.
            if (SharedManagers.facebookManager.IsFBLoggedIn() || _metaMapUIController == null)
            {
                facebookButton.SetActive(false);
            }          
        }
        OnUpdateUI();
    }

    private void OnDestroy()
    {
        if (facebookButton != null)
        {
            SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
        } 
    }

    private void OnDisable()
    {
        if (_metaMapUIController != null)
        {
            _metaMapUIController.OnUpdateUI -= OnUpdateUI;
        }
    }

    private void SetupIndependentUpdateCoroutine()
    {
        StartCoroutine(UpdateUI());
    }

    private IEnumerator UpdateUI()
    {
        while (true)
        {
            OnUpdateUI();
            yield return new WaitForSeconds(UpdateDelay);
        }
    }
    
    private void OnFBLoginChanged(bool isLoggedIn)
    {
        facebookButton.SetActive(!isLoggedIn);
    }

    public void OnLifeButtonRelease()
    {
        string location = "LIFEBANK";
        MetricsManager.SendPELBERIXCustomEvents( "2646", location, 
            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false);

        if (_metaMapUIController != null)
        {
            _metaMapUIController.ShowLifeBankDialog(LIFEBANK_TAP_TELEMETRY_LOCATION);
        }
        else
        {
            // Off the map, the board manager opens the life bank instead.
            Managers.boardManager.ShowLifeBankDialog(LIFEBANK_TAP_TELEMETRY_LOCATION, null);
        }
    }

    public void OnFacebookButtonRelease()
    {
        if (_metaMapUIController != null) 
        {
            _metaMapUIController.FacebookLogin();
        } 
    }

    private void OnUpdateUI()
    {
        LifeManager lifeMgr = LifeManager.instance;
        int currentLives = lifeMgr.GetLifeCount();

        // The timer shows only below the max life count.
        if (currentLives < LifeManager.CalculateMaxLives())
        {
            string timeUntilNextLife = lifeMgr.GetTimeUntilNextLifeString( );
            lifeTimerText.text = timeUntilNextLife;
            lifeTimerText.gameObject.SetActive(true);
        }
        else
        {
            lifeTimerText.gameObject.SetActive(false);
        }

        // The count of empty hearts sets the loop, so filledLifeHearts needs at least as many
        // entries. With 5 hearts and 3 lives, hearts 0 to 2 are filled.
        int heartCount = emptyLifeHearts.Count;
        for (int i = 0; i < heartCount; ++i)
        {
            bool isFilled = i < currentLives;
            filledLifeHearts[i].SetActive(isFilled);
        }

        if (lifeCountText != null)
        {
            lifeCountText.text = currentLives.ToString();
        }

        // Going from 2 to 3 lives anchors the effect at filledLifeHearts[2]; with no hearts it
        // goes on the count label.
        if (currentLives > _currentLifeCount)
        {
            Transform extraLifeParent;
            if (heartCount > 0)
            {
                extraLifeParent = filledLifeHearts[currentLives - 1].transform;
            }
            else
            {
                extraLifeParent = lifeCountText.transform;
            }
            
            PlayExtraLifeEffect(extraLifeParent);
        }
        _currentLifeCount = currentLives;
    }

    void PlayExtraLifeEffect(Transform parentTranform)
    {
        GameObject extraLifeEffect = EffectManager.PlayMetaMapParticleEffect(
            extraLifeEffectPrefab, parentTranform.position, null, parentTranform, this, null, -1f);
        
        // Every renderer of the spawned effect gets extraLifeEffectRenderQueue.
        Renderer[] renderers = extraLifeEffect.GetComponentsInChildren<Renderer>();
        for (int i = 0, count = renderers.Length; i < count; i++)
        {
            renderers[i].material.renderQueue = extraLifeEffectRenderQueue;
        }  
    }
}
