/*
 * Shows the progress of up to two objectives. AddObjective registers a tracker and switches to the
 * one- or two-objective layout. It then puts a scaled copy of the objective's icon where the
 * layout's placeholder icon was and hides the placeholder. Each frame Update polls the first two
 * trackers and rewrites the matching text mesh when a value or goal changed. A rise to a new
 * positive value runs an elastic scale tween through iTween name callbacks, shows a background
 * highlight until the tween ends, plays a pooled particle effect, and updates telemetry fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Manages the UI displaying the current level objectives.
/// MVC pattern. This controller is the observer of the model.
/// </summary>
public class ObjectivesUIController : MonoBehaviour
{
    public GameObject textField;

    private int _lastNumberOfRedPegsLeft = 0;

    public GameObject oneObjectiveIcon;
    public GameObject twoObjectivePegTextField;
    public GameObject twoObjectiveOtherTextField;
    public GameObject twoObjectiveIcon;

    public GameObject oneObjectiveLayout;
    public GameObject twoObjectiveLayout;

    public GameObject bgHighlight;

    private int _previousValue;
    private Vector3 _tweenTextScale;
    /// <summary>
    /// Read from textField's x scale in AddObjective, after textField may have been switched to the
    /// two-objective field.
    /// </summary>
    private float _textTweenEndScale;
    public float textTweenTime = 0.3f;
    public float textTweenStartScale = 1.25f;

    private List<ObjectiveTracker> _objectives = new List<ObjectiveTracker>();

    private void Start()
    {
        oneObjectiveLayout.SetActive(false);
        twoObjectiveLayout.SetActive(false);
    }

    public void AddObjective(LevelObjective objective)
    {
        ObjectiveTracker tracker = new ObjectiveTracker();
        tracker.objective = objective;
        _objectives.Add(tracker);

        //hide parent icon and move new icon
        GameObject parentIcon = null;
        // A second objective redirects textField to the peg field, so tracker 0 writes there and
        // tracker 1 writes to twoObjectiveOtherTextField.
        if (_objectives.Count > 1)
        {
            oneObjectiveLayout.SetActive(false);
            twoObjectiveLayout.SetActive(true);
            textField = twoObjectivePegTextField;
            parentIcon = twoObjectiveIcon;
        }
        else
        {
            oneObjectiveLayout.SetActive(true);
            parentIcon = oneObjectiveIcon;
        }

        // Falls back to the manager's default icon when this objective has none assigned.
        GameObject iconPrefab = objective.iconPrefab ?? Managers.objectivesManager.defaultIconPrefab;

        //copy icon and instantiate in parentIcon's parent
        GameObject copyIcon = (GameObject)GameObject.Instantiate(iconPrefab);
        Transform copyIconTrans = copyIcon.transform;
        Transform parentIconTrans = parentIcon.transform;
        // The copy sits beside the placeholder under the same parent, with the same position and
        // rotation.
        copyIconTrans.parent = parentIconTrans.parent;
        copyIconTrans.position = parentIconTrans.position;
        copyIconTrans.rotation = parentIconTrans.rotation;

        //set sprite icon to parentIcon's size
        Bounds spriteBounds = parentIcon.renderer.bounds;
        float spriteCorrectSize = spriteBounds.size.y;
        //prefab size is based off of in game sizes (bigger than in layout)
        float spriteBoundsSizeY = spriteBounds.size.y / copyIconTrans.localScale.y;
        // This reduces to the copy's own y scale, as long as the placeholder's height is not zero.
        // For example, a height of 2 with a copy y scale of 0.5 gives 4, then a residual of 0.5,
        // so the copy ends at half the placeholder's x and y scale with the placeholder's z.
        float residualScale = spriteCorrectSize / spriteBoundsSizeY;
        Vector3 parentIconScale = parentIconTrans.localScale;
        copyIconTrans.localScale = new Vector3(parentIconScale.x * residualScale, parentIconScale.y * residualScale, parentIconScale.z);

        //hide icon
        parentIcon.SetActive(false);

        _textTweenEndScale = textField.transform.localScale.x;
        bgHighlight.SetActive(false);
    }

    private void Update()
    {
        int objectivesCount = _objectives.Count;
        if(objectivesCount > 0)
        {
            ObjectiveTracker tracker1 = _objectives[0];
            // HasChanged also stores the values it reads, so it is called once per tracker per
            // frame. The first poll always reports a change.
            if (tracker1.HasChanged())
            {
                UpdateObjectiveText(tracker1.objective, textField);
            }
        }

        if (objectivesCount > 1)
        {
            ObjectiveTracker tracker2 = _objectives[1];
            if (tracker2.HasChanged())
            {
                UpdateObjectiveText(tracker2.objective, twoObjectiveOtherTextField);
            }
        }
    }

    private void UpdateObjectiveText(LevelObjective objective, GameObject textObject)
    {
        int goal = objective.GetGoalValue();
        int val = objective.GetCurrentValue();

        tk2dTextMesh textMesh = textObject.GetComponent<tk2dTextMesh>();
        textMesh.text = objective.GetProgressText();
        textMesh.Commit();

        // Tween in text when first objective peg is hit
        if (val > 0 && _previousValue != val)
        {
            string tweenName = "objectiveTextTween";
            // Stopping the tween by name lets a new hit restart it instead of running two at once.
            iTween.StopByName(tweenName);
            // Reset to one so z stays 1 while UpdateTextTween writes only x and y.
            _tweenTextScale = Vector3.one;
            Hashtable ht = new Hashtable();
            ht.Add("name", tweenName);
            ht.Add("from", textTweenStartScale);
            ht.Add("to", _textTweenEndScale);
            ht.Add("easeType", iTween.EaseType.easeOutElastic);
            ht.Add("time", textTweenTime);
            // iTween calls these methods by name on this game object, so renaming UpdateTextTween
            // or TextTweenComplete breaks the tween.
            ht.Add("onupdate", "UpdateTextTween");
            ht.Add("onupdatetarget", gameObject);
            ht.Add("oncomplete", "TextTweenComplete");
            ht.Add("oncompletetarget", gameObject);
            iTween.ValueTo(textMesh.gameObject, ht);

            bgHighlight.SetActive(true);

            Transform parentObject = textObject.transform;
            // Plays at the single-layout icon's position, parented to the text object being
            // updated.
            Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.ObjectiveComplete, oneObjectiveIcon.transform.position, null, parentObject);
        }
        _previousValue = val;

        MetricsManager.telemetry_sob = goal;
        // For example, a goal of 5 with a value of 2 gives 3 remaining.
        MetricsManager.telemetry_rob = goal - val;
    }

    private void UpdateTextTween(float val)
    {
        _tweenTextScale.x = val;
        _tweenTextScale.y = val;
        textField.transform.localScale = _tweenTextScale;
    }

    private void TextTweenComplete()
    {
        bgHighlight.SetActive(false);
    }

}


/// <summary>
/// Remembers the last value and goal read from one objective, so the UI rewrites text only on a
/// change.
/// </summary>
public class ObjectiveTracker
{
    public LevelObjective objective;
    /// <summary>
    /// -1 makes the first HasChanged call report a change for a value of 0 or more.
    /// </summary>
    public int lastValue = -1;
    public int lastGoalValue = -1;

    /// <summary>
    /// Both checks always run, so both stored values are refreshed even when the first one already
    /// differed.
    /// </summary>
    public bool HasChanged()
    {
        bool hasChanged = false;

        int currentValue = objective.GetCurrentValue();

        if (currentValue != lastValue)
        {
            lastValue = currentValue;
            hasChanged = true;
        }

        int currentGoalValue = objective.GetGoalValue();

        if (currentGoalValue != lastGoalValue)
        {
            lastGoalValue = currentGoalValue;
            hasChanged = true;
        }

        return hasChanged;
    }
}
