/*
 * Drives per-level camera effects: saturation through a ColorCorrectionCurves component,
 * full-screen shade and flash sprites made from levelShadePrefab, zoom of the UI camera with the
 * main camera following a target inside a fixed rectangle, and a random shake. Saturation and zoom
 * use iTween value tweens that call methods on this object by name on every update, so those names
 * must stay as written. Awake records the main camera's starting view as the clamp rectangle and,
 * at the first board start, the position a shake restores. The zoom tweens' current factor also
 * decides whether a shake restores that position.
 */
using UnityEngine;
using System;
using System.Collections;

/*!
 * ** This manager is not added to the SharedManagers, because it belongs to a specific instance that only lives during each level! **
 *  Managers that live only during a level should go into each LevelManager instance
 * 
 * Manages the color and blur effects of the camera
 */
public class CameraFXManager : MonoBehaviour
{

    // Constants ------------------------------------
    public const float DefaultCameraOrthographicSize = 10f;

    // Fields ---------------------------------------
    private ColorCorrectionCurves colorCorrect;
    /// <summary>
    /// Used both for the single persistent levelShade and for each short-lived flash sprite.
    /// </summary>
    public GameObject levelShadePrefab;
    private GameObject levelShade;
    /// <summary>
    /// Maps tween name to the Time.time its tween should end, so EaseValue can tell whether one is
    /// still running.
    /// </summary>
    private Hashtable activeTweens = new Hashtable();

    private Vector3 _originalCameraPosition;
    /// <summary>
    /// Set only at the first board start; later board starts keep the stored position.
    /// </summary>
    private bool _cameraPositionStored = false;
    private Rect _cameraConstraint;
    private bool _isCameraShakeActive;
    private Func<Vector3> _cameraTargetGetter;

    // Zoom
    private float _currentCameraZoom = 1.0f;

    // Methods --------------------------------------
    void Awake()
    {
        colorCorrect = Camera.main.GetComponent<ColorCorrectionCurves>();

        // The Adreno 225 is the shittiest GPU supported: some of our devices don't support this effect at all, which can cause a crash
        if (SystemInfo.graphicsDeviceName == "Adreno (TM) 225")
        {
            // With colorCorrect null, SetSaturation and EaseSaturation return without doing
            // anything.
            colorCorrect = null;
        }

        levelShade = Instantiate(levelShadePrefab) as GameObject;
        levelShade.SetActive(false);
        // Centred on the origin, keeping the prefab's depth.
        levelShade.transform.position = new Vector3(0, 0, levelShade.transform.position.z);

        // Setup our camera constraints
        float vertExtent = Camera.main.orthographicSize;
        float horzExtent = vertExtent * Camera.main.aspect;
        // Example: size 10 and aspect 0.75 with the camera at the origin give a rectangle from
        // (-7.5, -10) sized 15 by 20; it is never updated afterwards.
        _cameraConstraint = new Rect(Camera.main.transform.position.x - horzExtent, Camera.main.transform.position.y - vertExtent, horzExtent * 2, vertExtent * 2);

        // Store the original camera position
        Managers.boardManager.OnBoardStart += delegate() {
            _originalCameraPosition = _cameraPositionStored ? _originalCameraPosition : Camera.main.transform.localPosition;
            _cameraPositionStored = true;
        };
    }

    /// <summary>
    /// Also called by this exact name on each update of EaseSaturation's tween.
    /// </summary>
    public void SetSaturation(float value)
    {
        if (colorCorrect == null)
            return;

        colorCorrect.saturation = value;
        // Enabled only when more than 0.01 from 1: 0.995 turns the effect off, 0.98 keeps it on.
        colorCorrect.enabled = (Math.Abs (value - 1.0f) > 0.01f);
    }

    public void EaseSaturation(float toValue, float time = 0.3f)
    {
        if (colorCorrect == null)
            return;

        var saturation = colorCorrect.saturation;
        // Starting from the current saturation lets a new ease continue from wherever the last one
        // stopped.
        EaseValue(saturation, toValue, "SetSaturation", time);
    }
        
    public void Flash(float duration, Color flashColor, float intensity = 1.0f)
    {
        var initialColor = new Color (flashColor.r, flashColor.g, flashColor.b, 0f);
        var flashingColor = new Color (flashColor.r, flashColor.g, flashColor.b, intensity);
        // Each flash gets its own sprite, placed 0.1 further along -z than the level shade, so it
        // can overlap a shade already showing.
        var flashShade = Instantiate (levelShadePrefab) as GameObject;
        flashShade.SetActive (true);
        flashShade.transform.position = new Vector3 (0, 0, levelShade.transform.position.z) + 0.1f * Vector3.back;
        Managers.effectManager.FadeSprite (flashShade.GetComponent<tk2dSprite>(), duration, flashingColor, initialColor, iTween.EaseType.easeInOutSine);
        // Destroyed at 1.1 times the duration, e.g. 0.55 s for 0.5 s, so the fade finishes first.
        this.InvokeAsync (duration * 1.1f, delegate {
            Destroy(flashShade);
        });
    }

    /*!
     * Shade the level, making it darker with the specified color as the multipler 
     */
    public void ShadeLevel(float easeDuration = 0.5f, Color? shadeColor = null)
    {
        // Defaults to opaque black; the fade runs from this colour at alpha 0 up to the given
        // alpha.
        if (shadeColor == null) {
            shadeColor = new Color (0, 0, 0, 1);
        }
     
        var removeColor = new Color (shadeColor.Value.r, shadeColor.Value.g, shadeColor.Value.b, 0);
        levelShade.SetActive(true);
        Managers.effectManager.FadeSprite(levelShade.GetComponent<tk2dSprite>(), easeDuration, removeColor, (Color)shadeColor, iTween.EaseType.easeInOutSine);
    }

    /*!
     * Remove shade from the level, making it bright again
     */
    public void UnshadeLevel(float easeDuration = 0.5f)
    {
        // Fade to a value that will produce white when multipled
        Color currColor = levelShade.GetComponent<tk2dSprite>().color;
        var shade = new Color(currColor.r, currColor.g, currColor.b, 0);
        Managers.effectManager.FadeSprite(levelShade.GetComponent<tk2dSprite>(), easeDuration, currColor, shade, iTween.EaseType.easeInOutSine);

        // Remove the level shade
        this.InvokeAsync(easeDuration * 1.1f, delegate() {
            // Runs at 1.1 times the ease duration, after the fade to alpha 0 has finished.
            levelShade.SetActive(false);
        });
    }


    //// Easing callback utilities ----------------------------------------------------------
    private void EaseValue(float fromValue, float toValue, string callbackName, float time = 0.3f)
    {
        if (gameObject == null) {
            PDebug.Log ("EaseValue found null gameObject");
            return;
        }

        // Set up the callback
        string callbackKey = gameObject.name + callbackName;

        // if still active
        if (activeTweens.ContainsKey(callbackKey) && Time.time < (float)activeTweens[callbackKey]) {
            // An ease under this key, made of the object name plus callback name to match DoEase's
            // tween name, has not reached its end time: it is stopped and the new one starts 0.1 s
            // later, still from the value read at this call.
            iTween.StopByName(callbackKey);
            this.InvokeAsync(0.1f, delegate () {
                DoEase(fromValue, toValue, callbackName, time);
                // Example: a 0.3 s ease at t=2 records 2.3; a call at 2.1 stops it, starts anew
                // near 2.2 and records about 2.5.
                activeTweens[callbackKey] = Time.time + time;
            });
        } else {
            //ok proceed
            DoEase(fromValue, toValue, callbackName, time);
            activeTweens[callbackKey] = Time.time + time;
        }
    }

    private void DoEase(float fromValue, float toValue, string callbackName, float time)
    {
        if (gameObject == null) {
            PDebug.LogError("DoEase found null gameObject");
            return;
        }

        Hashtable animTable = new Hashtable();
        // The name lets EaseValue stop this tween with StopByName.
        animTable.Add("name", gameObject.name + callbackName);
        animTable.Add("from", fromValue);
        animTable.Add("to", toValue);
        animTable.Add("time", time);
        // iTween calls the method of this name on the object each update with the current value
        // between from and to.
        animTable.Add("onupdate", callbackName);
        animTable.Add("onupdatetarget", gameObject);
        iTween.ValueTo(gameObject, animTable);
    }
    // ------------------------------------------------------------------------------------


    //// Zoom ------
    public void DoCameraZoom(float zoomFactor, float zoomInTime, Func<Vector3> getTargetLocation)
    {
        Camera uiCamera = gameObject.GetComponent<tk2dUIManager>().UICamera;

        // The factor is 10 divided by the UI camera's size: size 5 gives 2, size 10 gives 1.
        _currentCameraZoom = DefaultCameraOrthographicSize / uiCamera.camera.orthographicSize;

        // We need to track our target location as we zoom
        _cameraTargetGetter = getTargetLocation;

        Hashtable animTable = new Hashtable();
        animTable.Add("from", _currentCameraZoom);
        animTable.Add("to", zoomFactor);
        animTable.Add("time", zoomInTime);
        animTable.Add("onupdate", "OnZoomTweenUpdate_CameraFXManager");
        animTable.Add("onupdatetarget", gameObject);
        // Zoom tweens are unnamed, so EaseValue's StopByName never affects them.
        iTween.ValueTo(gameObject, animTable);
    }

    public void DoCameraZoomToDefault(float zoomTime)
    {
        // With no target getter the camera stays where it is while zooming back to factor 1, apart
        // from the clamp.
        _cameraTargetGetter = null;

        Hashtable animTable = new Hashtable();
        animTable.Add("from", _currentCameraZoom);
        animTable.Add("to", 1.0f);
        animTable.Add("time", zoomTime);
        animTable.Add("onupdate", "OnZoomTweenUpdate_CameraFXManager");
        animTable.Add("onupdatetarget", gameObject);
        iTween.ValueTo(gameObject, animTable);
    }

    private void OnZoomTweenUpdate_CameraFXManager(float newZoomFactor)
    {
        _currentCameraZoom = newZoomFactor;

        Camera uiCamera = gameObject.GetComponent<tk2dUIManager>().UICamera;
        // Example: factor 2 sets size 5; factor 1 restores size 10.
        uiCamera.camera.orthographicSize = DefaultCameraOrthographicSize / newZoomFactor;
        UpdateCameraTarget();
    }

    private void UpdateCameraTarget()
    {
        Transform cameraTransform = Camera.main.transform;
        // Without a target the current position is kept, so only the clamp moves the camera.
        Vector3 target = _cameraTargetGetter == null ? cameraTransform.localPosition : _cameraTargetGetter();
        cameraTransform.localPosition = new Vector3(target.x, target.y, cameraTransform.localPosition.z);
        ApplyCameraConstraint();
    }

    private void ApplyCameraConstraint()
    {
        Transform cameraTransform = Camera.main.transform;
        Vector3 position = cameraTransform.localPosition;
        float vertExtent = Camera.main.orthographicSize;
        float horzExtent = vertExtent * Camera.main.aspect;
        // Keeps the visible area inside the Awake rectangle. Example: rectangle x from -7.5 to 7.5
        // and a half-width of 3.75 allow x from -3.75 to 3.75; at the original view size min and
        // max meet, pinning the camera to the rectangle's centre.
        float maxX = _cameraConstraint.xMax - horzExtent;
        float minX = _cameraConstraint.xMin + horzExtent;
        float maxY = _cameraConstraint.yMax - vertExtent;
        float minY = _cameraConstraint.yMin + vertExtent;
        position.x = Mathf.Clamp(position.x, minX, maxX);
        position.y = Mathf.Clamp(position.y, minY, maxY);
        cameraTransform.localPosition = position;
    }

    //// Shake ------
    public void DoCameraShake(float startAmount, float endAmount, float duration, float secondsPerMove = 0.01f)
    {
        StartCoroutine(CameraShake(startAmount, endAmount, duration, secondsPerMove));
    }

    private IEnumerator CameraShake(float startAmount, float endAmount, float duration, float secondsPerMove = 0.01f)
    {
        // A shake requested while another runs ends at once with no effect.
        if (!_isCameraShakeActive) {
            _isCameraShakeActive = true;

            // Do a camera shake effect
            Camera mainCamera = gameObject.GetComponent<tk2dUIManager>().UICamera;

            float initialTime = Time.time;
            Vector3 lastDisplacement = Vector3.zero;
            Vector3 lastPosition = mainCamera.transform.position;
            while (Time.time - initialTime < duration) {
                // Progress the shake amt
                float amt = Mathf.Lerp(startAmount, endAmount, (Time.time - initialTime)/duration);
                // Example: amounts 0.5 to 0 over 1 s give an offset radius of 0.25 halfway
                // through.
                var displacementFromBase = amt * UnityEngine.Random.insideUnitCircle;
                // We need to revert our last displacement before applying our new one
                mainCamera.transform.position -= lastDisplacement;
                mainCamera.transform.position += (Vector3)displacementFromBase;
                lastDisplacement = displacementFromBase;
            
                yield return new WaitForSeconds(secondsPerMove);
            }
        
            // Return to original location and ignore future constraints ***
            // Zoom is the clue: if we're all at 1, we know no futher immediate action is being done
            if (Mathf.Abs (Managers.feverManager.currentZoomFactor - 1.0f) <= 0.01f
                && Mathf.Abs (_currentCameraZoom - 1.0f) <= 0.01f) {
                PDebug.Log ("Restoring camera position after shake to " + _originalCameraPosition);
                mainCamera.transform.localPosition = _originalCameraPosition;
            }

            // When either zoom is away from 1, the restore is skipped and the camera keeps its
            // last random offset, since the loop never undoes that final displacement.
            _isCameraShakeActive = false;
        }
    }
}
