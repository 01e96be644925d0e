/*
 * Upgrades saved PersistedData one schema version at a time until it reaches version 5, and
 * records the outcome in MetricsManager.telemetry_mig. The public Migrate calls the private
 * dispatcher in a loop, and the dispatcher picks the step for the data's current version. Each
 * step builds a fresh PersistedData, copies fields across, deep-clones the level, preference and
 * inventory lists, and repairs a missing player ID. Up-to-date data comes back as the same
 * instance; data that needed any step comes back as a new object.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class PersistedDataMigrator
{
	/// <summary>
	/// Target schema version. Data at or above this value is returned untouched, and the migration
	/// loop keeps running until a step's output reaches it.
	/// </summary>
	public const int expectedSaveDataVersion = 5;

    public PersistedDataMigrator(){}
    
    /// <summary>
    /// Deep-copies a list by calling Clone on every element, so later edits to the migrated data
    /// cannot reach the source lists. The original list must be non-null because its Count is read
    /// first, and each Clone result is cast back to TValue.
    /// </summary>
    public static List<TValue> CloneListCloningValues<TValue>(List<TValue> original) where TValue : ICloneable
	{
        // list with no net allocations if initial size matches original.
	    var clone = new List<TValue>(original.Count);
	    foreach(var item in original)
	        clone.Add((TValue)item.Clone());
        return clone;
	}
    
    /// <summary>
    /// PersistedDataMigrator Migrate
    /// returns null if something goes wrong
    /// </summary>
    public static PersistedData Migrate(PersistedData data)
    {
        // first just make sure the file exists, or that data was loaded
        if(data != null && data.schemaVersion >= expectedSaveDataVersion) {
            // A version above 5 also counts as up to date and takes this path without any change.
            MetricsManager.telemetry_mig = (int)PersistedDataManager.MIGRATION_STATUS.ExistingUser;
            PDebug.Log("Save data version is the latest, doing nothing");
            return data;
        }

        PersistedData outData = data;
        // Stays 0 for null input. It is only read when migration succeeded, which requires
        // non-null input, so the 0 never reaches the status name.
        int oldSchemaVersion=0;
        if(outData!=null)
        {
            oldSchemaVersion= data.schemaVersion;
        }

        // Each pass advances exactly one version. For example, a v2 save goes 2→3, 3→4 and 4→5
        // over three passes.
        while(outData!=null && outData.schemaVersion<expectedSaveDataVersion)
        {
            outData = Migrate(outData, outData.schemaVersion);
        }

        if(outData!=null)
        {
            int versionNumber= outData.schemaVersion;
            // The status name is built from the start and end versions; for example, a v3 save
            // ends at 5 and gives "V3ToV5User". Enum.Parse throws if MIGRATION_STATUS has no
            // member with that name, so each start version the loop accepts needs a matching
            // entry.
            string migrationStatus = string.Format("V{0}ToV{1}User", oldSchemaVersion, versionNumber);
            PersistedDataManager.MIGRATION_STATUS status = (PersistedDataManager.MIGRATION_STATUS)Enum.Parse(typeof(PersistedDataManager.MIGRATION_STATUS), migrationStatus);
            MetricsManager.telemetry_mig = (int)status;
        }
        else
        {
            // Reached only when null data was passed in, because every step here either returns a
            // new object or throws.
            MetricsManager.telemetry_mig = (int)PersistedDataManager.MIGRATION_STATUS.MigrationFailed;
        }

        return outData;
    }
    
    private static PersistedData Migrate(PersistedData data, int dataVersion)
    {
        // Versions other than 2, 3 and 4 throw, so a save older than version 2 makes the public
        // Migrate throw rather than return null. The load paths in PersistedDataManager catch that
        // exception.
        switch(dataVersion)
        {
            case 2:
                PDebug.Log("Migrate save data format from version 2 to version 3");
                return MigrateFromV2ToV3(data);
            case 3:
                PDebug.Log("Migrate save data format from version 3 to version 4");
                return MigrateFromV3ToV4(data);
            case 4:
                PDebug.Log("Migrate save data format from version 4 to version 5");
                return MigrateFromV4ToV5(data);
            default:
                throw new System.Exception("Unknow save data version");
        }
    }
    
    private static PersistedData MigrateFromV4ToV5(PersistedData inData)
    {
        // This guard keeps the step from being applied to the wrong version, even if it is called
        // outside the dispatcher.
        if(inData.schemaVersion!=4)
            throw new System.Exception("Unknown Error: trying to call MigrateFromV4ToV5() on a non v4 saved data");
        
        // Only the fields assigned below carry over. Every other field keeps the value a new
        // PersistedData starts with.
        PersistedData outData        = new PersistedData();
        outData.schemaVersion        = 5; // we're migrating TO this
        outData.lifeCount            = inData.lifeCount;
        outData.coinBalance          = inData.coinBalance;
        outData.isMonetizer          = inData.isMonetizer;
        outData.boughtLifePacks      = inData.boughtLifePacks;
        outData.boughtPOLExtraBalls  = inData.boughtPOLExtraBalls;
        outData.hasSentFBRequest     = inData.hasSentFBRequest;
        outData.playerID             = inData.playerID;
        outData.playerFBID           = inData.playerFBID;
        outData.roundID              = inData.roundID;
        outData.maxLevelPlayed       = inData.maxLevelPlayed;
        outData.crewGateName         = inData.crewGateName;
        outData.crewGateIsCompleted  = inData.crewGateIsCompleted;
        outData.crewGateTimerEndTime = inData.crewGateTimerEndTime;
        outData.localNotificationEnabled = inData.localNotificationEnabled;
        outData.extraBallBoostEnabled = inData.extraBallBoostEnabled;   
        outData.lastReturnFlowTime       = inData.lastReturnFlowTime;
        outData.boostsUsedCount       = inData.boostsUsedCount;

        // update all the levels to match the current level naming scheme.
        outData.levels.Clear();
        foreach(var level in inData.levels)
        {
            outData.levels.Add(level.Clone() as PersistedLevelData);
            // Any recorded score on level090c marks all content complete in the v5 data. A
            // maxScore of 0 leaves the flag at its default.
            if(level.name == "level090c" && level.maxScore > 0) {
                outData.hasCompletedAllAvailableContent = true;
            }
        }
        
        // update all the preferences from the SaveData version, null by default.
        outData.preferences          = CloneListCloningValues<PersistedPreferenceData>(inData.preferences);
        outData.inventory            = CloneListCloningValues<InventoryItemData>(inData.inventory);
        
        // corrupt data or first load - set to unique ID from Unity
        if(outData.playerID == "Unknown" || string.IsNullOrEmpty(outData.playerID))
            outData.playerID = SystemInfo.deviceUniqueIdentifier;

        return outData;
    }
    
    private static PersistedData MigrateFromV3ToV4(PersistedData inData)
    {
        if(inData.schemaVersion!=3)
            throw new System.Exception("Unknown Error: trying to call MigrateFromV3ToV4() on a non v3 saved data");
        
        // This is the same field-for-field copy as the v4-to-v5 step, with the version set to 4
        // and no level-based completion flag.
        PersistedData outData        = new PersistedData();
        outData.schemaVersion        = 4; // we're migrating TO this
        outData.lifeCount            = inData.lifeCount;
        outData.coinBalance          = inData.coinBalance;
        outData.isMonetizer          = inData.isMonetizer;
        outData.boughtLifePacks      = inData.boughtLifePacks;
        outData.boughtPOLExtraBalls  = inData.boughtPOLExtraBalls;
        outData.hasSentFBRequest     = inData.hasSentFBRequest;
        outData.playerID             = inData.playerID;
        outData.playerFBID           = inData.playerFBID;
        outData.roundID              = inData.roundID;
        outData.maxLevelPlayed       = inData.maxLevelPlayed;
        outData.crewGateName         = inData.crewGateName;
        outData.crewGateIsCompleted  = inData.crewGateIsCompleted;
        outData.crewGateTimerEndTime = inData.crewGateTimerEndTime;
        outData.localNotificationEnabled = inData.localNotificationEnabled;
        outData.extraBallBoostEnabled = inData.extraBallBoostEnabled;   
        outData.lastReturnFlowTime       = inData.lastReturnFlowTime;
        outData.boostsUsedCount       = inData.boostsUsedCount;
        
        // update all the levels to match the current level naming scheme.
        outData.levels.Clear();
        foreach(var level in inData.levels)
        {
            outData.levels.Add(level.Clone() as PersistedLevelData);
        }
        
        // update all the preferences from the SaveData version, null by default.
        outData.preferences          = CloneListCloningValues<PersistedPreferenceData>(inData.preferences);
        outData.inventory            = CloneListCloningValues<InventoryItemData>(inData.inventory);
        
        // corrupt data or first load - set to unique ID from Unity
        if(outData.playerID == "Unknown" || string.IsNullOrEmpty(outData.playerID))
            outData.playerID = SystemInfo.deviceUniqueIdentifier;

        return outData;
    }
    
    private static PersistedData MigrateFromV2ToV3(PersistedData inData)
    {
        if(inData.schemaVersion!=2)
            throw new System.Exception("Unknown Error: trying to call MigrateFromV2ToV3() on a non v2 saved data");
        
        PersistedData outData = new PersistedData();
        outData.schemaVersion = 3; // we're migrating TO this
        // Unlike the later steps, this one copies neither boughtLifePacks nor boughtPOLExtraBalls,
        // so in v3 those fields take their new-object values.
        outData.lifeCount = inData.lifeCount;
        outData.coinBalance = inData.coinBalance;
        outData.isMonetizer = inData.isMonetizer;
        outData.hasSentFBRequest = inData.hasSentFBRequest;
        outData.playerID = inData.playerID;
        outData.playerFBID = inData.playerFBID;
        outData.roundID = inData.roundID;
        
        // Saves past level 31 are clamped to 31 with the level031 crew gate already completed; for
        // example, maxLevelPlayed 40 becomes 31. Values from 16 to 31 are kept and complete the
        // level016 gate, and values below 16 leave no gate active.
        if (inData.maxLevelPlayed > 31) {
            outData.maxLevelPlayed = 31;
            outData.crewGateName = "level031";
            outData.crewGateIsCompleted = true;
            outData.crewGateTimerEndTime = string.Empty;
        }
        else if (inData.maxLevelPlayed >= 16) {
            outData.maxLevelPlayed = inData.maxLevelPlayed;
            outData.crewGateName = "level016";
            outData.crewGateIsCompleted = true;
            outData.crewGateTimerEndTime = string.Empty;
        }
        else {
            outData.maxLevelPlayed = inData.maxLevelPlayed;
            outData.crewGateName = string.Empty;
            outData.crewGateIsCompleted = false;
            outData.crewGateTimerEndTime = string.Empty;
        }
        outData.localNotificationEnabled = inData.localNotificationEnabled;
        outData.extraBallBoostEnabled = inData.extraBallBoostEnabled;
        outData.lastReturnFlowTime = inData.lastReturnFlowTime;
        outData.boostsUsedCount = inData.boostsUsedCount;
        
        // update all the levels to match the current level naming scheme.
        outData.levels.Clear();
        foreach(var level in inData.levels)
        {
            // Reads three characters at offset 5 as the level number; for example, "level012"
            // gives "012" and then 12. A name shorter than 8 characters makes Substring throw,
            // which aborts the whole migration.
            string previousIndexString = level.name.Substring(5, 3);
            int previousIndex = -1;
            // On a parse failure, TryParse sets previousIndex to 0, overwriting the -1, so the
            // range test below drops the level.
            int.TryParse(previousIndexString, out previousIndex);
            // Only levels 1 to 31 survive, matching the clamp on maxLevelPlayed above. For
            // example, "level045" is left out of the v3 data.
            if(previousIndex > 0 && previousIndex <= 31) {
                outData.levels.Add(level.Clone() as PersistedLevelData);
            }
        }
        
        // update all the preferences from the SaveData version, null by default.
        outData.preferences = CloneListCloningValues<PersistedPreferenceData>(inData.preferences);
        outData.inventory = CloneListCloningValues<InventoryItemData>(inData.inventory);
        
        // corrupt data or first load - set to unique ID from Unity
        if(outData.playerID == "Unknown" || string.IsNullOrEmpty(outData.playerID)) {
            // A player ID of "Unknown" or empty is replaced by the device's unique identifier, as
            // in the later steps.
            outData.playerID = SystemInfo.deviceUniqueIdentifier;
        }
        
        return outData;
    }
}
