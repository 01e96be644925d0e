/*
 * Shows a loading spinner around scene changes. DoTransitionIn activates it, scales it from
 * startScale to endScale, then pulses it while fading the white fill in, and only when that pulse
 * finishes does it invoke the caller's callback. OnLevelWasLoaded measures how long the scene load
 * took, repositions the spinner for the new scene and, after transitionOutDelay, DoTransitionOut
 * shrinks it back and fades the fill out before deactivating it. The localized loading label is
 * drawn once into a render texture on the spinner material, and drawn again only after the app
 * resumes from a pause.
 */
using System;
using System.Collections;
using UnityEngine;

public class LoadingSpinner : MonoBehaviour
{
    // The metamap scene has no hud, so the spinner is not shifted there.
    private const string MetamapSceneName = "metamap";

    // When we are transitioning to all scenes but the metamap we want to adjust our position by -0.6
    private const float LevelsYOffset = -0.6f;

    private const string LoadingScreenID = "LoadingScreenID";
    public tk2dSprite whiteFillSprite;
    public float startScale;
    public float endScale;
    public float transitionTime;
    public float pulseTime;
    public float pulseAmount;
    public Material loadingSpinnerMaterial;
    public float transitionOutDelay;
    public GameObject loadingTextHelper;

    private Transform _transform;
    private Action _callback;
    private bool _transitionIn;
    private float _transitionStartTime;
    private float _loadLevelStartTime;
    private float _levelLoadTime;
    private RenderTexture _renderTexture;

    /// <summary>
    /// Created in Awake and parented to the spinner; it is switched on only briefly while the label
    /// is drawn into the texture.
    /// </summary>
    private GameObject _loadingTextHelper; // this is a clone of the prefab

    #region UnityMethods

    void Awake()
    {
        _loadingTextHelper = (GameObject)GameObject.Instantiate(loadingTextHelper);
        _loadingTextHelper.transform.parent = this.transform;
        _loadingTextHelper.SetActive(false);

        _transform = transform;
        // The spinner starts hidden and stays inactive until DoTransitionIn, but the helper clone
        // already exists by then.
        gameObject.SetActive(false);
    }

    private void Start()
    {
        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
        for (int i = 0, max = meshRenderers.Length; i < max; i++)
        {
            // Reading material gives each renderer its own material instance; the high render
            // queue makes the spinner draw after geometry in lower queues so it sits on top.
            meshRenderers[i].material.renderQueue = 10000;
        }
    }

    private void InitializeLoadingTextRenderTexture()
    {
        // The label texture is built once and cached; HandleApplicationPause clears this field so
        // the next transition draws it again.
        if(_renderTexture != null)
            return;
        
        _loadingTextHelper.SetActive(true);

        var textMesh = _loadingTextHelper.GetComponentInChildren<tk2dTextMesh>(); 
        textMesh.text = SharedManagers.localizationManager.GetLocalizedString(LoadingScreenID, null) + "...";
        textMesh.Commit();
        var textCam = _loadingTextHelper.GetComponentInChildren<Camera>();
        textCam.aspect = 1;
        Texture tex = loadingSpinnerMaterial.mainTexture;
        // Reuses a render texture already set on the material, otherwise creates a 256x256 one
        // with a 16-bit depth buffer and assigns it, so the material always shows what the text
        // camera draws.
        if(tex is RenderTexture)
            _renderTexture = tex as RenderTexture;
        else
        {
            _renderTexture = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB32);
            loadingSpinnerMaterial.mainTexture = _renderTexture;
        }

        // Scale the mesh to fit nicely into the render texture
        float width = textMesh.renderer.bounds.size.x;
        var scaleObject = textMesh.gameObject.transform;
        Vector3 scale = scaleObject.localScale;
        // The text ends up about 0.95 units wide whatever its size was; e.g. a measured width of
        // 1.9 multiplies the scale by 0.5. Because the factor comes from the current width,
        // running this again after a resume leaves the size unchanged.
        scale *= (.95f / width);
        scaleObject.localScale = scale;

        textCam.targetTexture = _renderTexture;
        
        // Renders a single frame into the texture by hand before the helper is switched off, so
        // the label is a still image rather than live text.
        textCam.Render();
        _loadingTextHelper.SetActive(false);
    }
    
    public void HandleApplicationPause( bool isPaused )
    {
        if ( !isPaused )
        {
            // Clearing the cached texture on resume makes the next DoTransitionIn redraw the
            // label.
            _renderTexture = null;
        }
    }
    
    void OnLevelWasLoaded(int unityLevelIndex)
    {
        // _loadLevelStartTime is stamped in TransitionInComplete just before the callback runs, so
        // this is the time spent loading the scene; TransitionOutComplete reports it.
        _levelLoadTime = Time.realtimeSinceStartup - _loadLevelStartTime;

        Vector3 adjustedVector = _transform.localPosition;
        if (Application.loadedLevelName == MetamapSceneName)
            adjustedVector.y = 0;
        else
        	adjustedVector.y = LevelsYOffset;

        _transform.localPosition = adjustedVector;

		StartCoroutine(WaitThenDoTransitionOut());
    }

	private IEnumerator WaitThenDoTransitionOut()
	{
		yield return new WaitForSeconds(transitionOutDelay);
		DoTransitionOut();
	}
    
    public void DoTransitionIn(Action callback)
    {
        _callback = callback;
        _transitionIn = true;
        _transitionStartTime = Time.realtimeSinceStartup;
        gameObject.SetActive(true);

        InitializeLoadingTextRenderTexture();
        
        // Cancels any tween still running on the spinner, such as an unfinished transition out,
        // before the scale-in starts.
        iTween.Stop(gameObject);
        AkSoundEngine.PostEvent("Play_Loading_Screen_In", gameObject);
        transform.localScale = new Vector3(startScale, startScale, 1);
        // When the scale reaches endScale, iTween calls DoPulseTween on this object to continue
        // the chain.
        iTween.ScaleTo(gameObject, new Hashtable() { { "scale", new Vector3(endScale, endScale, 1) }, { "time", transitionTime }, { "oncomplete", "DoPulseTween" }, { "oncompletetarget", gameObject } });
    }
    
    private void DoPulseTween()
    {
        iTween.PunchScale(gameObject, new Hashtable() { { "amount", new Vector3(pulseAmount, pulseAmount, 1) }, { "time", pulseTime }, { "oncomplete", "TransitionInComplete" }, { "oncompletetarget", gameObject } });
        // Runs alongside the punch; with _transitionIn true, AlphaTweenUpdate uses the value
        // directly as alpha, fading the white fill in over pulseTime.
        iTween.ValueTo(gameObject, new Hashtable() { { "from", 0f }, { "to", 1f }, { "time", pulseTime }, { "onupdate", "AlphaTweenUpdate" }, { "onupdatetarget", gameObject } });
    }
    
    private void AlphaTweenUpdate(float value)
    {
        // Shared by both transitions: going in, alpha rises from 0 to 1; going out, it is 1 -
        // value, so the fill fades from opaque to clear.
        float alpha = _transitionIn ? value : 1 - value;
        whiteFillSprite.color = new Color(1f, 1f, 1f, alpha);
    }
    
    private void TransitionInComplete()
    {
        if (_callback != null)
        {
            // The start time is taken only when a callback is pending. Because the callback is
            // cleared after it runs, a later completion without a new DoTransitionIn neither
            // repeats it nor resets the load timer.
            _loadLevelStartTime = Time.realtimeSinceStartup;
            _callback();
            _callback = null;
        }
    }
    
    public void DoTransitionOut()
    {
        _transitionIn = false;
        iTween.Stop(gameObject);
        AkSoundEngine.PostEvent("Play_Loading_Screen_Out", gameObject);
        // easeInExpo makes the shrink start slowly and finish fast; deactivation happens in
        // TransitionOutComplete once it ends.
        iTween.ScaleTo(gameObject, new Hashtable() { { "scale", new Vector3(startScale, startScale, 1) }, { "time", transitionTime }, { "easeType", iTween.EaseType.easeInExpo }, { "oncomplete", "TransitionOutComplete" }, { "oncompletetarget", gameObject } });
        iTween.ValueTo(gameObject, new Hashtable() { { "from", 0f }, { "to", 1f }, { "time", transitionTime }, { "onupdate", "AlphaTweenUpdate" }, { "onupdatetarget", gameObject } });
    }
    
    private void TransitionOutComplete()
    {
        gameObject.SetActive(false);
        // Covers everything from DoTransitionIn to here; the bracketed figure is the scene load
        // part measured in OnLevelWasLoaded.
        float totalTime = Time.realtimeSinceStartup - _transitionStartTime;
        Debug.LogWarning("---------- LEVEL TRANSITION TOOK " + totalTime + " (" + _levelLoadTime + ") SECONDS ----------");
    }

    #endregion
}
