// Telemetry: a metric built by MetricsManager goes through Copernicus to the metrics server.
using System.IO;
using UnityEngine;
using Xunit;

public class MetricsTests
{
    [Fact]
    public void AMetricReachesTheMetricsServer()
    {
        using TestWorld world = new TestWorld();
        string server = world.UseServerCopy();
        // The shared managers' object with its Copernicus child, set as in the GlobalObjects prefab and woken once built.
        GameObject shared = new GameObject("SharedManagers");
        shared.SetActive(false);
        shared.AddComponent<ServerTunablesManager>();
        shared.AddComponent<ABTestManager>();
        shared.AddComponent<SharedManagers>();
        GameObject metrics = new GameObject("Copernicus");
        metrics.transform.parent = shared.transform;
        Copernicus copernicus = metrics.AddComponent<Copernicus>();
        copernicus.metricsServiceUrl = "https://copernicus.example/metrics";
        copernicus.product = "pegglemobile";
        copernicus.productVersion = "1.0";
        copernicus.platform = "android";
        copernicus.GameThrottleFile = "pegglemobile_android.json";
        copernicus.Jsonizer = metrics.AddComponent<CopernicusJsonAdapter>();
        shared.SetActive(true);
        EngineLoop.RunFor(0.5f);

        MetricsManager.telemetry_ldn = "level001";
        MetricsManager.telemetry_eor = "win";
        MetricsManager.SendCopernicusGamePlayData();
        // A metric that comes while the first is on its way is sent after it.
        EngineLoop.Step(1 / 60f);
        MetricsManager.telemetry_ldn = "level002";
        MetricsManager.SendCopernicusGamePlayData();
        EngineLoop.RunFor(1f);

        string posted = Path.Combine(server, "copernicus.example", "metrics.posted");
        Assert.True(File.Exists(posted), "nothing was posted to the metrics server");
        string body = File.ReadAllText(posted);
        Assert.Contains("\"MetricsType\":\"GamePlayData\"", body);
        Assert.Contains("\"ldn\":\"level001\"", body);
        Assert.Contains("\"ldn\":\"level002\"", body);
        Assert.True(world.Exceptions.Count == 0, string.Join("\n", world.Exceptions));
    }
}
