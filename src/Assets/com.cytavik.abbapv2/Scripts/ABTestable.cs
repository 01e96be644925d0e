using System.Collections.Generic;

/// <summary>
/// Something whose settings an A/B test may change. The ABTestManager hands it the test variables once
/// they have arrived from the server: the common ones, overlaid by those of its resource (null for none).
/// </summary>
public interface ABTestable
{
    string GetABTestResourceID();
    void ApplyABTestVariables(Dictionary<string, string> variables);
}
