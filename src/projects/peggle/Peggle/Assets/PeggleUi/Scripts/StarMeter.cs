/*
 * Star meter driven by the score manager: the current value is the running total score, the
 * thresholds are the star thresholds, and the markers sit at thirds of the fill. In a boss battle,
 * Start swaps in the boss background. Once the boss power exists, it labels this meter with the
 * boss name if this is the registry's boss meter, and with a localized string otherwise. Outside
 * boss battles the label is hidden.
 */
using UnityEngine;

public class StarMeter : LinearMeter
{
    private const string YourBossBattleTextID = "YourBossBattleTextID";
    public GameObject normalBackground;
    public GameObject bossBattleBackground;
    public tk2dTextMesh bossBattleText;
    // functions

    protected override void Start()
    {
        base.Start();

        if (Managers.bossBattleManager.isBossBattleActive)
        {
            // normalBackground is toggled only under this same check, so both backgrounds must be
            // assigned together.
            if (bossBattleBackground != null)
            {
                bossBattleBackground.SetActive(true);
                normalBackground.SetActive(false);
            }
            
            
            // The label is deferred until bossMasterPower is non-null, because the boss meter
            // reads its name from it.
            this.InvokeWhenConditionIsTrue(() => 
            {
                bossBattleText.gameObject.SetActive(true);
                if (gameObject == Managers.objectRegistry.bossScoreMeter)
                {
                    bossBattleText.text = Managers.bossBattleManager.bossMasterPower.GetLocalizedName().ToUpper();
                }
                else
                {
                    bossBattleText.text = SharedManagers.localizationManager.GetLocalizedString(YourBossBattleTextID);    
                }
                
                bossBattleText.Commit();
            }, () => {return (Managers.bossBattleManager.bossMasterPower != null);});
        }
        else
        {
            if (bossBattleBackground != null)
            {
                normalBackground.SetActive(true);
                bossBattleBackground.SetActive(false);
            }
            
            bossBattleText.gameObject.SetActive(false); 
        }
  }

    public override int[] GetThresholds()
    {
        return Managers.scoreManager.starThresholds;
    }

    public override int GetCurrentValue()
    {
		return Managers.scoreManager.runningTotalScore;
    }

    /// <summary>
    /// Markers 0, 1 and 2 sit at 0, one third and two thirds of the fill; for example, index 1
    /// gives 0.333. A negative index gives 0, and any index above 2 gives a full meter.
    /// </summary>
    protected override float GetClippedFillAmountForMarker(int index)
    {
        if (index < 0)
        {
            return 0f;
        }
        if (index > 2)
        {
            return 1f;
        }
        else
        {
            return (index / 3.0f);
        }        
    }
}
