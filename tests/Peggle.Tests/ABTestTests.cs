// A/B test variables: fetched from the game server and handed to every registered testable.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ABTestTests
{
    private sealed class Testable : ABTestable
    {
        public string resourceID;
        public Dictionary<string, string> variables;

        public string GetABTestResourceID() { return resourceID; }
        public void ApplyABTestVariables(Dictionary<string, string> received) { variables = received; }
    }

    [Fact]
    public void VariablesReachTestablesRegisteredBeforeAndAfterTheyArrive()
    {
        using TestWorld world = new TestWorld();
        world.UseServerCopy();
        // The shared managers' object: the server tunables wake first and name the server.
        GameObject shared = new GameObject("SharedManagers");
        shared.AddComponent<ServerTunablesManager>();
        ABTestManager abTestManager = new GameObject("ABTestManager").AddComponent<ABTestManager>();
        Testable early = new Testable { resourceID = "pricing_test" };
        abTestManager.RegisterTestable(early);
        Assert.Null(early.variables);

        EngineLoop.RunFor(0.5f);
        Assert.True(abTestManager.HasReceivedData());
        Assert.Equal("30", early.variables["life_recharge"]);
        Assert.Equal("false", early.variables["sku_price_visible"]);

        Testable late = new Testable();
        abTestManager.RegisterTestable(late);
        Assert.Equal("30", late.variables["life_recharge"]);
        Assert.False(late.variables.ContainsKey("sku_price_visible"));
        Assert.Empty(world.Exceptions);
    }
}
