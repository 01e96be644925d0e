/*
 * Reveals the board by sliding this overlay down from local y 20 to 0 and turning pegs visible as
 * the sprite's lower edge passes them. Setup hides every currently visible peg and sorts them from
 * top to bottom. During the tween, SlideInUpdate pops pegs off the front of that list while they
 * sit above the edge. On completion, SlideInComplete shows any that remain and tells the board
 * manager the reveal is done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 
public class BackgroundScreenOverlay : MonoBehaviour {
    public float slideInTime;
    public GameObject sprite;

    private Transform _spriteTransform;
    private float _spriteHalfHeight;
    private List<Peg> _hiddenPegs = new List<Peg>();

    void Start() {
        Managers.boardManager.OnStateChanged += OnBoardStateChanged;

        Vector3 position = transform.localPosition;
        // Starts well above the board so that the MoveTo to local y 0 slides the overlay in.
        position.y = 20.0f;
        transform.localPosition = position;

        Setup();
    }

    private void Setup() {
        _spriteTransform = sprite.transform;
        BoxCollider collider = sprite.GetComponent<BoxCollider>();
        // World half-height of the sprite's collider, scaled by the x lossy scale, e.g. size.y 4
        // at scale 0.5 gives 1.
        _spriteHalfHeight = (collider.size.y * 0.5f) * _spriteTransform.lossyScale.x;

        GatherPegs();
    }

    private void GatherPegs() {
        List<Peg> pegs = Managers.pegManager.allPegsAndBricks;

        foreach (Peg peg in pegs) {
            // Only pegs that are both active and rendered are hidden here and revealed later.
            // Other pegs are left as they are.
            bool isPegVisible = (peg.gameObject.activeSelf && peg.renderer.enabled);

            if (isPegVisible) {
                _hiddenPegs.Add(peg);
                peg.SetVisible(false);
            }
        }

        // Descending y order puts the highest peg first, which lets SlideInUpdate stop at the
        // first peg still below the edge.
        _hiddenPegs.Sort(delegate(Peg a, Peg b) {
            float aY = a.transform.position.y;
            float bY = b.transform.position.y;

            if (aY > bY) {
                return -1;
            } else if (bY > aY) {
                return 1;
            } else {
                return 0;
            }
        });
    }

    private void OnBoardStateChanged(BoardManager.State currentState) {
        if (currentState == BoardManager.State.RevealBoard) {
            Setup();
            DoSlideIn();
        }
    }

    private void DoSlideIn() {
        Hashtable hash = new Hashtable();
        hash.Add("y", 0.0f);
        hash.Add("islocal", true);
        hash.Add("time", slideInTime);
        hash.Add("easetype", iTween.EaseType.easeOutCubic);
        // iTween calls these callbacks by method name on this object, so the strings must match
        // the method names below.
        hash.Add("onupdate", "SlideInUpdate");
        hash.Add("onupdatetarget", gameObject);
        hash.Add("oncomplete", "SlideInComplete");
        hash.Add("oncompletetarget", gameObject);
        iTween.MoveTo(gameObject, hash);
    }

    private void SlideInUpdate() {
        // World y of the sprite's bottom edge.
        float yPos = _spriteTransform.position.y - _spriteHalfHeight;

        // Because the list is sorted, once the front peg is at or below the edge, every later peg
        // is too.
        while (_hiddenPegs.Count > 0) {
            Peg peg = _hiddenPegs[0];

            if (peg.transform.position.y > yPos) {
                peg.SetVisible(true);
                peg.SpawnPulse();
                _hiddenPegs.RemoveAt(0);
            } else {
                break;
            };
        }
    }

    private void SlideInComplete() {
        // Pegs the edge never passed during the slide are revealed here.
        foreach (Peg peg in _hiddenPegs) {
            peg.SetVisible(true);
            peg.SpawnPulse();
        }

        _hiddenPegs.Clear();
        Managers.boardManager.BoardRevealComplete();
    }
}
