using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class FeverMasterTV : MonoBehaviour
{
    public GameObject characterRoot;
    private CharacterAnimation _characterAnimation;

    /// <summary>
    /// With no character set up this skips all animation and reports completion at once, so a hit
    /// or miss still slides the TV out.
    /// </summary>
    private void PlayAnimation(CharacterAnimation.State animState)
    {
        if (_characterAnimation != null)
        {
            // Activate our gameObject before doing any animations.
            if (!gameObject.activeSelf)
            {
                // Uses the slide-in when a SlideInAndOut exists, otherwise just activates the
                // object.
                SlideInAndOut slideScript = (SlideInAndOut)GetComponent<SlideInAndOut>();
                if (slideScript != null)
                {
                    slideScript.SlideIn(false);
                }
                else
                {
                    gameObject.SetActive(true);
                }
            }

            // Unity will not start a coroutine on an inactive object, which is why the activation
            // above comes first.
            StartCoroutine(PlayAnimationCoroutine(animState));
        }
        else
        {
            // Nothing to animate -- just alert caller that we're done.
            OnAnimationCompleted(animState);
        }
    }

    private IEnumerator PlayAnimationCoroutine(CharacterAnimation.State animState)
    {
        // Activate our character root to begin animating.
        if (!characterRoot.activeSelf)
        {
            characterRoot.SetActive(true);
        }

        // Play the animation and wait until it ends to reset the character.
        float stateLength = _characterAnimation.Play(animState);
        // FeverNervous is left playing: no wait, no return to idle and no completion callback.
        if (animState != CharacterAnimation.State.FeverNervous)
        {
            yield return new WaitForSeconds(stateLength);

            // Make sure we're still in the animation we want to reset out of.
            // Also, guard that we only return to idle if we're not nervous. 
            if (_characterAnimation.GetState() == animState)
            {
                // If another state started during the wait, that later call owns the reset and
                // completion, and this one does nothing.
                _characterAnimation.Play(CharacterAnimation.State.FeverIdle);

                OnAnimationCompleted(animState);
            }
        }
    }

    public void OnFeverNervous()
    {
        PlayAnimation(CharacterAnimation.State.FeverNervous);
    }

    public void OnFeverHit()
    {
        PlayAnimation(CharacterAnimation.State.FeverExcited);
    }

    public void OnFeverMiss()
    {
        PlayAnimation(CharacterAnimation.State.FeverDisappointed);
    }

    private void OnAnimationCompleted(CharacterAnimation.State animState)
    {
        // Only the hit and miss results slide the TV out; the fever UI camera is disabled once
        // that slide finishes.
        if (animState == CharacterAnimation.State.FeverExcited ||
            animState == CharacterAnimation.State.FeverDisappointed)
        {
            GetComponent<SlideInAndOut>().SlideOut(() =>
            {
                Managers.objectRegistry.feverUICamera.enabled = false;
            });
        }
    }

    public void SetupCharacter(GameObject characterPrefab)
    {
        if (_characterAnimation != null)
        {
            // Removes the previous character so repeated setups don't stack instances under
            // characterRoot.
            Destroy(_characterAnimation.gameObject);
        }

        gameObject.SetActive(true);

        if (characterPrefab != null)
        {
            GameObject character = (GameObject)Instantiate(characterPrefab);
            // Reparenting does not change a child's layer, so it is copied from this object.
            character.layer = gameObject.layer;

            // Set the transform such that the prefab's positioning is preserved.
            Transform characterTransform = character.transform;
            Vector3 localPosition = characterTransform.localPosition;
            Vector3 localScale = characterTransform.localScale;
            // Assigning parent keeps the world position, so the prefab's local position and scale
            // are read first and reapplied after.
            characterTransform.parent = characterRoot.transform;
            characterTransform.localPosition = localPosition;
            characterTransform.localScale = localScale;

            _characterAnimation = character.GetComponent<CharacterAnimation>();

            // We're doing this to kick off the animation system, unfortunately.
            this.InvokeAsync(0.1f, () =>
            {
                // Hidden again 0.1 s later; PlayAnimation reactivates both when a fever event
                // arrives.
                characterRoot.SetActive(false);
                gameObject.SetActive(false);
            });
        }
    }
}
