/*
 * Lets an A/B test set how many turns the power stays active. The component registers with the
 * shared A/B test manager in Awake and unregisters in OnDestroy.
 */
using System;
using System.Collections.Generic;

public class SuperGuide : MasterPower, ABTestable {
    private const String ABTestVariableSuperGuideShotCount = "super_guide_shot_count";
    public GuideParams superGuideParams;

    private const int MinTurnsActive = 1;
 
    private void Awake() {
        SharedManagers.abTestManager.RegisterTestable(this);
    }

    private void OnDestroy() {
        SharedManagers.abTestManager.UnregisterTestable(this);
    }

    public String GetABTestResourceID() {
		return null;
    }

    public void ApplyABTestVariables(Dictionary<String, String> variables) {
        foreach (String fieldName in variables.Keys) {
            String value = variables[fieldName];

            switch (fieldName) {
                case ABTestVariableSuperGuideShotCount:
                    // Only the super_guide_shot_count key is used, and other keys are ignored. Its
                    // value is converted into numberOfTurnsActive, with MinTurnsActive (1) as the
                    // lowest value.
                    ABTestManager.TryConvertValueAbsolute(value, ref this.numberOfTurnsActive, MinTurnsActive);
                    break;
            }
        }
    }
}
