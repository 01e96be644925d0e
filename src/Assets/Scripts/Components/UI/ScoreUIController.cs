/*
 * Drives the score text: the running total, a per-shot tally shown after a shot completes, and
 * floating text spawned where a peg was hit. ScoreManager calls UpdateUI after each score change
 * and ActivateScoreText for each touched peg. Passing false to SetUpdateScoreTotal freezes the
 * total text until UpdateUI is called with forceUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ScoreUIController : MonoBehaviour
{

	public tk2dTextMesh scoreTotal;
    public tk2dTextMesh scoreTallyUpper;
    public tk2dTextMesh scoreTallyLower;
	public tk2dTextMesh scoreTallyStyle;
	public Vector2 scoreTextOffset;
	public float scoreDisplayTime;
    public Color scoreColor = Color.white;
    public Color scoreBoostColor = Color.white;
    public Color masterPowerColor = Color.white;
    
    private const string ScoreTallyMultiPegKey = "ScoreTallyMultiPeg";
    private const string ScoreTallySinglePegKey = "ScoreTallySinglePeg";
    private const string ScoreTallyStylePointsKey = "ScoreTallyStylePoints";
    
    private bool _updateScoreTotal = true;

    public static string FormatScoreString(int score)
	{
		return Platform.FormatNumber(score);
	}

	public void SetUpdateScoreTotal(bool updateScoreTotal) 
	{
		_updateScoreTotal = updateScoreTotal;
	}
    
    public void UpdateUI(bool forceUpdate = false)
    {
        ScoreManager scoreMgr = Managers.scoreManager;

		if (_updateScoreTotal || forceUpdate) {
			// The total shown excludes fever points, so AddFeverPoints raises the running total
			// without moving this text; a running total of 52000 with 2000 fever points shows
			// 50000.
			scoreTotal.text = FormatScoreString(scoreMgr.runningTotalScore - scoreMgr.feverPoints);
			scoreTotal.Commit();
		}
        
        int scorePerPeg = scoreMgr.scorePerPeg;
        int scoredPegCount = scoreMgr.scoredPegCount;
        // The tally appears only after a completed shot with a positive per-peg sum and at least
        // one scored peg, outside fever mode and before the level ends; otherwise all three tally
        // texts are hidden.
        if (Managers.boardManager.state == BoardManager.State.ShotComplete && scorePerPeg > 0 && scoredPegCount > 0
            && !Managers.feverManager.IsFeverModeActive()
			&& !Managers.boardManager.IsLevelFinished()) {
            scoreTallyUpper.gameObject.SetActive(true);
            scoreTallyLower.gameObject.SetActive(true);
            LocalizationManager localization = LocalizationManager.GetInstance();
            
            // The same map is reused for the style line below and is cleared first, so only
            // {SCORE} is substituted there.
            Dictionary<string, string> templateReplacementMap = new Dictionary<string, string>();
            templateReplacementMap.Add("{SCORE}", FormatScoreString(scorePerPeg));
            templateReplacementMap.Add("{COUNT}", scoredPegCount.ToString());
            // More than one peg selects the plural template, for example 3 pegs at 110 each; a
            // single peg selects the singular one.
            string scoreTallyUpperKey = scoredPegCount > 1 ? ScoreTallyMultiPegKey : ScoreTallySinglePegKey;
            scoreTallyUpper.text = localization.GetLocalizedString(scoreTallyUpperKey, templateReplacementMap);
            scoreTallyUpper.Commit();
            
            int ballScore = scoreMgr.ballScore;
			// A zero ball score leaves the lower line blank rather than showing 0.
			scoreTallyLower.text = ballScore > 0 ? FormatScoreString(ballScore) : String.Empty;
            scoreTallyLower.Commit();
            
            int ballStylePoints = scoreMgr.ballStylePoints;
            if (ballStylePoints > 0) {
                templateReplacementMap.Clear();
                templateReplacementMap.Add("{SCORE}", FormatScoreString(ballStylePoints));
                scoreTallyStyle.gameObject.SetActive(true);
                scoreTallyStyle.text = localization.GetLocalizedString(ScoreTallyStylePointsKey, templateReplacementMap);
                scoreTallyStyle.Commit();
            }
		} else {
            scoreTallyUpper.gameObject.SetActive(false);
            scoreTallyLower.gameObject.SetActive(false);
            scoreTallyStyle.gameObject.SetActive(false);
		}
	}
    
	public void ActivateScoreText(int score, Vector3 position, bool isBoost)
	{
		string scoreString = FormatScoreString(score);
		// Score text is placed at the hit position plus the configured offset; the boost label
		// later tweens from that point to the mirrored offset below the hit over one second.
		Vector3 scoreOffset = position + (Vector3)scoreTextOffset;
		GameTextController gameText =
			Managers.gameTextManager.ActivateGameText(scoreString,
                                                      scoreOffset,
                                                      scoreDisplayTime,
                                                      ObjectPoolManager.PoolType.GameText_Score);
		if (isBoost) {
			Vector3 boostOffset = position - (Vector3)scoreTextOffset;
            // The boost label is requested asynchronously with scoreDisplayTime as its first
            // argument, and gameText is replaced by it, so the tween moves the boost label and not
            // the score text.
            gameText = Managers.gameTextManager.ActivateGameTextAsync(scoreDisplayTime,
                                                                      SharedManagers.localizationManager.GetLocalizedString("PointBoostID"),
                                                                      scoreOffset,
                                                                      scoreDisplayTime,
                                                                      ObjectPoolManager.PoolType.GameText_PurplePeg);
            gameText.SetPositionTween(scoreOffset, boostOffset, 1.0f);
		}
	}
    
    
}
