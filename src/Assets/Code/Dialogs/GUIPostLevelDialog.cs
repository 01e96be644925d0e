/*
 * Shows the end-of-level result: level name, objectives with complete and incomplete icons, score
 * and stars, and Retry, Next and Close buttons. Start fills the fixed content. When a master power
 * is active, it waits until the panel reports a draw order for targetWidgets, then moves the
 * shooter's character into characterPlaceholder above the dialog. The caller then supplies
 * SetOutcome and either SetScores or SetBossBattleScores. Each button acts once through
 * _hasResult, returns the character to the cannon, destroys the dialog and raises its event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIPostLevelDialog : MonoBehaviour
{
    private static Color FailureRed = new Color(1.0f, 0.25f, 0.0f);

    private const string SuccessText = "SUCCESS!";
    private const string FailureText = "FAILED!";

    private const string NextButtonText = "Next";
    private const string MapButtonText = "Map";

    private const string YourBestTextFormat = "Your best: {0}";

    private const string YourScoreTextFormatID = "YourScoreTextFormatID";

    private const string BossScoreTextFormatID = "BossScoreTextFormatID";

    public GameObject retryButton;

    public GameObject nextButton;

    public GameObject retryButtonCentered;

    public GameObject closeButton;

    public UILabel levelName;
    public UILabel outcome;
    public UILabel[] objectivesText;
    public UI2DSprite objectiveIconPlaceholder;
    public GameObject[] completeIcons;
    public GameObject[] incompleteIcons;

    public UILabel newScore;

    public GameObject[] stars;
    public GameObject[] emptyStars;
    /// <summary>
    /// These colors become the outcome label's bottom gradient in SetOutcome.
    /// </summary>
    public Color successColor;
    public Color failureColor;

    public GameObject characterPlaceholder;
    public GameObject closedMasterFrame;

    public GameObject lifeUIPrefab;
    public Vector3 lifeUIPosition;

    /// <summary>
    /// Passed to DialogManager.GetDrawOrder; a result of -1 means the character cannot be moved
    /// yet.
    /// </summary>
    public UIWidget[] targetWidgets;

    public CharacterAnimation.State winCharacterState = CharacterAnimation.State.ShooterExcited;
    public CharacterAnimation.State lossCharacterState = CharacterAnimation.State.ShooterDisappointed;

    /// <summary>
    /// These fields hold the character transform's state before it was moved. MoveCharacterToFront
    /// writes them and RestoreCharacterToCannon reads them.
    /// </summary>
    private Vector3 _originalCharacterPos = Vector3.zero;
    private Vector3 _originalCharacterScale;
    private Transform _originalCharacterParent;
    /// <summary>
    /// Recorded in SetOutcome before the win or loss animation starts, and replayed when the
    /// character is restored.
    /// </summary>
    private CharacterAnimation.State _originalCharacterState;

    /// <summary>
    /// Guards the three button handlers so that only the first press takes effect.
    /// </summary>
    private bool _hasResult;

    public event System.Action OnRetry;
    public event System.Action OnNext;
    public event System.Action OnClose;

    void Start()
    {
        int levelIndex = SharedManagers.levelManager.GetCurrentLevelNumber();
        LocalizationManager lm = SharedManagers.localizationManager;

        //Localize the level name
        string localizedLevelName = lm.GetLocalizedString(Managers.boardManager.GetLevelNameStringID());

        // Series levels use the UIIntroLevelName template with a one-based number, so index 4
        // fills {LEVEL_NUMBER} with 5. A negative index shows the bare localized name.
        if (levelIndex >= 0)
        {
            //For series, append "Level #" before the level name
            var replacementDictionary = new Dictionary<string, string>();

            int humanReadableLevelNumber = levelIndex + 1;
            replacementDictionary["{LEVEL_NAME}"] = localizedLevelName;
            replacementDictionary["{LEVEL_NUMBER}"] = humanReadableLevelNumber.ToString();

            levelName.text = lm.GetLocalizedString("UIIntroLevelName", replacementDictionary);
        }
        else
        {
            levelName.text = localizedLevelName;
        }

        SetupObjectives(objectivesText, completeIcons, incompleteIcons);

        ObjectivesManager om = Managers.objectivesManager;
        Sprite objectiveIconSprite = om.GetObjectiveIconForDisplay();

        if ( objectiveIconSprite != null )
        {
            objectiveIconPlaceholder.sprite2D = objectiveIconSprite;
            Rect spriteRect = objectiveIconSprite.textureRect;

            // Same sizing as the point-of-loss dialog: the longer side keeps the widget size. For
            // example, a 100x200 sprite in a widget 60 high becomes 30x60.
            objectiveIconPlaceholder.aspectRatio = spriteRect.width / spriteRect.height;
            if ( spriteRect.width > spriteRect.height )
            {
                objectiveIconPlaceholder.SetDimensions( objectiveIconPlaceholder.width , (int)( objectiveIconPlaceholder.width / objectiveIconPlaceholder.aspectRatio ) );
            }
            else
            {
                objectiveIconPlaceholder.SetDimensions( (int)( objectiveIconPlaceholder.height * objectiveIconPlaceholder.aspectRatio ) , objectiveIconPlaceholder.height );
            }
            
        }

        // With no master power, the closed frame is shown and the character stays where it is.
        if (Managers.masterPowersManager.currentMasterPower.masterPowerID == MasterPowersManager.MasterPowerID.NONE)
        {
            closedMasterFrame.SetActive(true);
        }
        else
        {
            // The move is deferred until CanMoveCharacter returns true, because the render queue
            // needs the widgets' draw order.
            this.InvokeWhenConditionIsTrue(MoveCharacterToFront, CanMoveCharacter);
        }

        // The life UI is parented to the dialog at lifeUIPosition with unit scale and then left
        // inactive.
        GameObject lifeUIObj = (GameObject)Instantiate(lifeUIPrefab);

        lifeUIObj.transform.parent = this.gameObject.transform;
        lifeUIObj.transform.localPosition = lifeUIPosition;
        lifeUIObj.transform.localScale = new Vector3(1, 1, 1);

        lifeUIObj.SetActive( false );
    }

    public void SetOutcome( bool success )
    {
        LocalizationManager lm = SharedManagers.localizationManager;

        // On success both Retry and Next are shown and Next reads as continue. On failure only the
        // centered Retry is visible, although the hidden Next label still gets the map text.
        outcome.text = success ? lm.GetLocalizedString("UIPostLevelSuccess") : lm.GetLocalizedString("UIPostLevelFailed");
        outcome.gradientBottom = success ? successColor : failureColor;

        UILabel nextButtonLabel = nextButton.GetComponentInChildren<UILabel>();
        nextButtonLabel.text = success ? lm.GetLocalizedString("UIBossBattleResultNext") : lm.GetLocalizedString("UIPostLevelMap");

        Managers.soundManager.PostDialogOpen(success);

        retryButton.SetActive(success);
        retryButtonCentered.SetActive(!success);

        nextButton.SetActive(success);

        var shooter = Managers.objectRegistry.primaryShooter;
        var shooterCharacter = shooter.character;

        var shooterCharacterAnimation = shooterCharacter.GetCharacterAnimation();
        // Characters without an animation keep their state and do not react to the outcome.
        if (shooterCharacterAnimation != null)
        {
            _originalCharacterState = shooterCharacterAnimation.GetState();
            shooterCharacter.PlayAnimationState(success ? winCharacterState : lossCharacterState, true);
        }
    }

    /// <summary>
    /// Static so other dialogs can reuse it. Each array needs at least two entries: entry 0 is the
    /// points objective and entry 1 is the primary objective. The points objective counts as met
    /// once the running total reaches starThresholds[1]; with thresholds {1000, 2500, 4000}, a
    /// score of 2500 is complete.
    /// </summary>
    public static void SetupObjectives(UILabel[] objectivesText, GameObject[] completeIcons, GameObject[] incompleteIcons)
    {
        var om = Managers.objectivesManager;

        string[] objectivesTextStrings = new[] {om.GetPointsObjectiveDescription(), om.GetObjectiveDescriptionForDisplay()};
        SetObjectiveText(objectivesTextStrings, objectivesText);

        bool pointObjectiveComplete = Managers.scoreManager.runningTotalScore >= Managers.scoreManager.starThresholds[1];
        completeIcons[0].SetActive(pointObjectiveComplete);
        incompleteIcons[0].SetActive(!pointObjectiveComplete);

        bool completePrimaryObjective = om.GetPrimaryObjective().IsSatisfied();
        completeIcons[1].SetActive(completePrimaryObjective);
        incompleteIcons[1].SetActive(!completePrimaryObjective);
    }

    public static void SetObjectiveText(string[] text, UILabel[] objectivesText)
    {
        // Writes only as many labels as both arrays allow; extra labels keep their previous text
        // and extra strings are dropped.
        int min = Math.Min(text.Length, objectivesText.Length);
        for (int i = 0; i < min; i++ )
        {
            objectivesText[i].text = text[i];
        }
    }

    public void SetScores(int bestScorePoints, int newScorePoints, int newStars)
    {
        var lm = SharedManagers.localizationManager;
        string scoreText = lm.GetLocalizedString(YourScoreTextFormatID);
        newScore.text = string.Format(scoreText, ScoreUIController.FormatScoreString(newScorePoints));

        // Lights the first newStars stars, so 2 of 3 shows two; emptyStars is left untouched here.
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].SetActive(i < newStars);
        }
    }

    public void SetBossBattleScores(int playerPoints, int bossPoints)
    {
        var lm = SharedManagers.localizationManager;

        string scoreText = lm.GetLocalizedString(BossScoreTextFormatID);
        // The format receives the boss's master name and the boss's points.
        newScore.text = string.Format(scoreText, Managers.bossBattleManager.bossMasterPower.masterName, ScoreUIController.FormatScoreString(bossPoints));

        int numStars = stars.Length;
        // Hides both filled and empty stars, so emptyStars must be at least as long as stars.
        for (int i = 0; i < numStars; i++)
        {
            stars[i].SetActive(false);
            emptyStars[i].SetActive(false);
        }
    }

    public void OnRetryButtonRelease()
    {
        if (_hasResult)
        {
            return;
        }
        _hasResult = true;

        RestoreCharacterToCannon();
        // Destroy is deferred to the end of the frame, so the event handlers below still run while
        // the dialog exists.
        Destroy(this.gameObject);

        if (OnRetry != null)
        {
            OnRetry();
        }
    }

    public void OnNextButtonRelease()
    {
        if (_hasResult)
        {
            return;
        }
        _hasResult = true;

        RestoreCharacterToCannon();
        Destroy(this.gameObject);

        if (OnNext != null)
        {
            OnNext();
        }
    }

    public void OnCloseButtonRelease()
    {
        if (_hasResult)
        {
            return;
        }
        _hasResult = true;

         RestoreCharacterToCannon();
        Destroy(this.gameObject);

        if (OnClose != null)
        {
            OnClose();
        }
    }

    private bool CanMoveCharacter()
    {
        var panel = gameObject.GetComponent<UIPanel>();
        // A draw order of -1 means the panel cannot place the target widgets yet.
        return DialogManager.GetDrawOrder(panel, targetWidgets) > -1;
    }

    private void MoveCharacterToFront()
    {
        var panel = gameObject.GetComponent<UIPanel>();
        // The character renders one step above the widgets' slot in the panel. For example, a
        // starting queue of 3000 and draw order 5 gives 3006.
        int drawOrder = DialogManager.GetDrawOrder(panel, targetWidgets);

        var shooter = Managers.objectRegistry.primaryShooter;
        var shooterCharacter = shooter.character;
        var shooterCharacterAnimation = shooterCharacter.GetCharacterAnimation();
        if (shooterCharacterAnimation != null)
        {
            shooterCharacterAnimation.SetRenderQueue(panel.startingRenderQueue + drawOrder + 1);

            // The parent of the animation object is moved rather than the animation itself, so the
            // restore check looks one level higher for the placeholder.
            var shooterTransform = shooterCharacterAnimation.transform.parent.transform;
            _originalCharacterPos = shooterTransform.localPosition;
            _originalCharacterScale = shooterTransform.localScale;
            _originalCharacterParent = shooterTransform.parent;

            shooterTransform.parent = characterPlaceholder.transform;
            shooterTransform.localPosition = Vector3.zero;
            // The original local scale is reapplied under the new parent, so world size follows
            // the placeholder's scale.
            shooterTransform.localScale = _originalCharacterScale;
        }
    }

    private void RestoreCharacterToCannon()
    {
        var shooter = Managers.objectRegistry.primaryShooter;
        var shooterCharacter = shooter.character;
        var shooterCharacterAnimation = shooterCharacter.GetCharacterAnimation();
        // Acts only when the character currently sits under the placeholder, so a button pressed
        // before the move leaves it untouched.
        if (shooterCharacterAnimation != null && shooterCharacterAnimation.transform.parent.parent == characterPlaceholder.transform)
        {
            shooterCharacterAnimation.SetRenderQueue(-1);

            var shooterTransform = shooterCharacterAnimation.transform.parent.transform;
            shooterTransform.parent = _originalCharacterParent;
            shooterTransform.localScale = _originalCharacterScale;
            shooterTransform.localPosition = _originalCharacterPos;
            // Replays the state saved in SetOutcome; without that call, the field still holds the
            // enum's default value.
            shooterCharacterAnimation.Play(_originalCharacterState);
        }
    }
}
