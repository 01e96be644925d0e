// The player's progress on this device: PersistedDataManager with its JSON save, and the migration of an old XML save.
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;

public class SaveDataTests
{
    [Fact]
    public void ProgressIsSavedAndLoadedByARestartedGame()
    {
        using TestWorld world = new TestWorld();
        PersistedDataManager pdm = PersistedDataManager.instance;
        // As BoardManager.SaveLevelStats after a win, then a worse replay of the same level.
        pdm.RecordLevelData("level001", 12000, 3);
        pdm.UnlockLevel("level002");
        pdm.RecordCoinData(250);
        pdm.Save();
        pdm.RecordLevelData("level001", 500, 1);
        pdm.Save();
        EngineLoop.RunFor(1.5f);

        world.Restart();
        pdm = PersistedDataManager.instance;
        EngineLoop.RunFor(1.5f);

        Assert.Equal(3, pdm.GetLevelMaxStars("level001"));
        Assert.Equal(12000, pdm.GetLevelMaxScore("level001"));
        Assert.False(pdm.IsLevelLocked("level002"));
        Assert.True(pdm.IsLevelLocked("level003"));
        Assert.Equal(250, pdm.GetCoinBalance());
        Assert.Empty(world.Exceptions);
    }

    [Fact]
    public void AVersion2XmlSaveIsMigratedToTheCurrentSchema()
    {
        using TestWorld world = new TestWorld();
        PersistedData old = new PersistedData { schemaVersion = 2, playerID = "player-v2", coinBalance = 777, lifeCount = 2, maxLevelPlayed = 40 };
        old.levels.Add(new PersistedLevelData { name = "level005", locked = false, maxScore = 5000, maxStars = 2 });
        old.levels.Add(new PersistedLevelData { name = "level040", locked = false, maxScore = 900, maxStars = 1 });
        // The XML persistor keeps the path of the first data folder of the process (as on a device, where it never changes).
        string xmlFile = (string)typeof(XMLDataPersistor).GetField("PersistedDataFile", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Directory.CreateDirectory(Path.GetDirectoryName(xmlFile));
        using (FileStream stream = File.Create(xmlFile))
        {
            new XmlSerializer(typeof(PersistedData)).Serialize(stream, old);
        }

        PersistedDataManager pdm = PersistedDataManager.instance;

        Assert.Equal((int)PersistedDataManager.MIGRATION_STATUS.V2ToV5User, MetricsManager.telemetry_mig);
        Assert.Equal("player-v2", pdm.GetPlayerID());
        Assert.Equal(777, pdm.GetCoinBalance());
        Assert.Equal(2, pdm.GetLifeCount());
        Assert.Equal(2, pdm.GetLevelMaxStars("level005"));
        // Version 3 kept the first 31 levels and granted the crew gates passed on the way.
        Assert.True(pdm.IsLevelLocked("level040"));
        Assert.Equal(31, pdm.GetMaxLevelPlayed());
        Assert.Equal("level031", pdm.GetCrewGateName());
        Assert.True(pdm.IsCrewGateCompleted());
        Assert.False(File.Exists(xmlFile));
        // The migrated data was written before the old file went: a restart with no save in between finds it.
        world.Restart();
        pdm = PersistedDataManager.instance;
        Assert.Equal("player-v2", pdm.GetPlayerID());
        Assert.Equal(777, pdm.GetCoinBalance());
        Assert.Empty(world.Exceptions);
        if (Path.GetDirectoryName(xmlFile) != world.DataPath) Directory.Delete(Path.GetDirectoryName(xmlFile), true);
    }

    [Fact]
    public void ACorruptSaveStartsAFreshPlayer()
    {
        using TestWorld world = new TestWorld();
        File.WriteAllText(JSONDataPersistor.PersistedDataFile, "{\"schemaVersion\": 5, \"levels\": [");

        PersistedDataManager pdm = PersistedDataManager.instance;

        Assert.Equal(IACCoinManager.DEFAULT_COIN_VALUE, pdm.GetCoinBalance());
        Assert.Equal(0, pdm.GetTotalStars());
        // Its online save is its own, under the device's id.
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, pdm.GetPlayerID());
        Assert.Empty(world.Exceptions);
    }
}
