// Stand-in for the Upsight Unity SDK's UpsightReward: a reward that Upsight content unlocks (a test builds one for
// Upsight.NextReward).
public class UpsightReward
{
    public string name;
    public int quantity;
    public string receipt;
}
