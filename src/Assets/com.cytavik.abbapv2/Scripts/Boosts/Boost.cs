/*
 * Base component for a boost. Subclasses supply the type and may override the activation rules,
 * while this class decides unlocking, seeds free boosts into inventory and decides when a reminder
 * is due. Seeding runs in Start, or, when an A/B test key is set, after the A/B manager delivers
 * data, which may first overwrite seedAmount through ApplyABTestVariables. SeedBoost handles the
 * one-time seed on the unlock level plus a per-level extra seed from game-data tunables, and
 * SeedBoostPostLevel grants the remainder after a post-level tutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Boost : MonoBehaviour, ABTestable {
    
    /// <summary>
    /// Unknown is -1 and the other values count up from 0, so they double as indexes into the boost
    /// manager's boosts array.
    /// </summary>
    public enum BoostType
    {
        Unknown = -1,
        ExtraGreenPegs,
        ExtraPurplePegs,
        SuperMaster,
        RainbowBall,
        TimeBombExtender,
        RingOfFire,
        ExtraBalls,
        SuperGuide,
        ExtraBallsPointOfLoss,
        ExtraLivesDeferred,
        CrewGateDeferred,
        PyroBall,
        EggNet,
        UnlimitedLives,
        CoinsDeferred,
        BossBattleRetry
    }

    public string                   unlockedAtLevel;
    public string                   tutorialName;
    public string                   reminderTutorialName;
    public int                      reminderSeedAmount = 0;
    public string                   postLevelTutorialName;

    /// <summary>
    /// A reminder is due when the lives lost on the level are a positive multiple of this value,
    /// for example 5, 10 or 15 with the default.
    /// </summary>
    public int                      reminderLossFrequency = 5;

    public string                   abTestVariableKey;
    /// <summary>
    /// Target inventory for the first seed; a positive tunable or the A/B test value can overwrite
    /// it.
    /// </summary>
    public int                      seedAmount = 3;
    
    public string                   BoostNameStringKey;
    public string                   purchaseConfirmationTitle;
    public string                   purchaseConfirmationDescription;
    public string                   iconSpriteName;
    public string                   largeIconSpriteName;
    public UIAtlas                  iconSpriteAtlas;
    
    public abstract BoostType boostType { get; }

    public static StoreItemID GetStoreItemID(BoostType boostType)
    {
        switch (boostType)
        {
            case BoostType.ExtraGreenPegs:
                return StoreItemID.ExtraGreenPeg;
            case BoostType.ExtraPurplePegs:
                return StoreItemID.ExtraPurplePeg;
            case BoostType.SuperMaster:
                return StoreItemID.SuperMaster;
            case BoostType.RainbowBall:
                return StoreItemID.RainbowBall;
            case BoostType.TimeBombExtender:
                return StoreItemID.TimeBombExtender;
            case BoostType.RingOfFire:
                return StoreItemID.RingOfFire;
            case BoostType.ExtraBalls:
                return StoreItemID.MoreBalls;
            case BoostType.ExtraBallsPointOfLoss:
                return StoreItemID.MoreBallsPointOfLoss;
            case BoostType.SuperGuide:
                return StoreItemID.SuperGuide;
            case BoostType.ExtraLivesDeferred:
                return StoreItemID.MoreLives;
            // The crew gate item is resolved at call time from the persisted gate name and the
            // primary offer of that gate's bundle.
            case BoostType.CrewGateDeferred:
                string crewGateName = PersistedDataManager.instance.GetCrewGateName();
                return CrewGateManager.instance.GetBundleForCrewGate(crewGateName).primaryOffer.itemID;
            case BoostType.EggNet:
                return StoreItemID.EggNet;
            case BoostType.UnlimitedLives:
                return StoreItemID.UnlimitedLives;
            case BoostType.BossBattleRetry:
                return StoreItemID.BossRebattle;
            // Types without a case here, such as PyroBall and CoinsDeferred, map to Unknown.
            default:
                return StoreItemID.Unknown;
        }
    }

    private void Awake()
    {
        // With a test key set, seeding waits for A/B data; SeedBoost removes this handler when it
        // runs, so it seeds once this way.
        if (!string.IsNullOrEmpty(abTestVariableKey))
        {
            ABTestManager mgr = SharedManagers.abTestManager;
            mgr.RegisterTestable(this);
            mgr.OnReceivedData += SeedBoost_void;
        }
    }

    protected virtual void Start()
    {
        if (string.IsNullOrEmpty(abTestVariableKey))
        {
            SeedBoost();
        }
    }
    
    /// <summary>
    /// Unlocked when no level is set, when that level is the one loaded, or once it has been
    /// completed.
    /// </summary>
    public bool IsUnlocked()
    {
        if (String.IsNullOrEmpty(unlockedAtLevel))
        {
            return true;
        }
        if (Application.loadedLevelName == unlockedAtLevel)
        {
            return true;
        }

        return SharedManagers.levelManager.HasCompletedLevel(unlockedAtLevel);
    }
    
    public virtual bool CanActivate()
    {
        return true;
    }

    public virtual void Activate()
    {
    }
   
    public virtual void Deactivate()
    {
    }

    /// <summary>
    /// By default, an activated boost cannot be turned off again from its button.
    /// </summary>
    public virtual bool CanDeactivate()
    {
        return false;
    }
    
    private void SeedBoost_void() {
        SeedBoost();
    }

    public virtual string GetDeferredGrantMessage()
    {
        return String.Empty;
    }
    /// <summary>
    /// Seed method called during the start method. This checks conditions to ensure boosts are only seeding under pre-designated circumstances.
    /// </summary>
    /// <returns></returns>
    public bool SeedBoost()
    {
        bool hasChanges = false;
        string currentLevel = Application.loadedLevelName;

        // The first-seed branch runs only on the unlock level, only on the first attempt, and only
        // once per boost type, as tracked by the seeded record.
        if (currentLevel == unlockedAtLevel &&
            SharedManagers.levelManager.IsFirstAttemptAtCurrentLevel() &&
            !BoostManager.GetBoostSeeded(boostType))
        {
            if (GameDataTunables.IsGameDataTunablesEnabled())
            {
                int? boostTunableAmount;

                GameDataTunables.GetBoostSeededAmmount(boostType.ToString(), out boostTunableAmount);

                if (boostTunableAmount != null)
                {
                    // A positive tunable replaces seedAmount; a null or non-positive value keeps
                    // the current one.
                    if (boostTunableAmount != null && boostTunableAmount > 0)
                    {
                        seedAmount = (int)boostTunableAmount;
                    }
                }
            }

            //Fetch a reference to our boost manager in use.
            BoostManager manager = SharedManagers.boostManager;

            //Get our current amount of boosts.
            int currentAmount = BoostManager.GetBoostInventoryCount(boostType);

            //Find our delta on the boost.
            int amountToAdd = seedAmount - currentAmount;

            // Tops inventory up to seedAmount; for example, a seed of 3 with 1 held adds 2, and
            // holding 3 or more adds nothing and records no seed. When a post-level tutorial
            // exists, one boost is given only if none is held, and zero otherwise, though the seed
            // is still recorded.
            if (amountToAdd > 0)
            {
                if (!String.IsNullOrEmpty(postLevelTutorialName))
                {
                    amountToAdd = currentAmount == 0 ? 1 : 0;
                }

                PDebug.Log("Seeding boost. amountToAdd == " + amountToAdd);

                //Grant the boosts. 
                manager.GrantBoosts(boostType, amountToAdd, null, true);

                //Change the flag to indicated we have changes.
                hasChanges = true;

                BoostManager.RecordBoostSeeded(boostType);
            }
        }

        // The extra seed runs once per boost and level descriptive name, never on the metamap, and
        // grants this level's tunable amount for the current attempt when that amount is positive.
        if(GameDataTunables.IsGameDataTunablesEnabled() && !LevelManager.IsMetamapActiveScene() && !BoostManager.GetBoostExtraSeeded(boostType, Managers.boardManager.levelDescriptiveName))
        {
            int? boostTunableAmount;

            GameDataTunables.GetExtraBoostSeededAmmount(boostType.ToString(), Managers.boardManager.levelDescriptiveName, SharedManagers.levelManager.IsFirstAttemptAtCurrentLevel(), out boostTunableAmount);

            if(boostTunableAmount != null)
            {
                if(boostTunableAmount != null && boostTunableAmount > 0)
                {
                    SharedManagers.boostManager.GrantBoosts(boostType, (int)boostTunableAmount, null, true);

                    hasChanges = true;

                    BoostManager.RecordBoostExtraSeeded(boostType, Managers.boardManager.levelDescriptiveName);
                }
            }
        }
        
        // Removing the A/B handler here also covers the Start path, where it was never added,
        // since removing an absent handler has no effect.
        SharedManagers.abTestManager.OnReceivedData -= SeedBoost_void;
        return hasChanges;
    }

    /// <summary>
    /// Seed method that always gets called once when a Post-Level Tutorial occurs.
    /// </summary>
    /// <returns>True for seeding success.</returns>
    public bool SeedBoostPostLevel()
    {
        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            int? boostTunableAmount;

            GameDataTunables.GetBoostSeededAmmount(boostType.ToString(), out boostTunableAmount);

            if (boostTunableAmount != null)
            {
                if (boostTunableAmount != null && boostTunableAmount > 0)
                {
                    seedAmount = (int)boostTunableAmount;
                }
            }
        }

        //Fetch a reference to our boost manager in use.
        BoostManager manager = SharedManagers.boostManager;

        //Fetch our current amount of boosts.
        int currentAmount = BoostManager.GetBoostInventoryCount(boostType);

        //Subtract one as we use the first one to complete the post level tutorial.
        int amountToAdd = seedAmount - 1;

        //If it is still positive, seed the boosts.
        if (amountToAdd > 0)
        {
            manager.GrantBoosts(boostType, amountToAdd, null, true);
            return true;
        }
        // With seedAmount at 1 or less, nothing is granted and false is returned; for example, a
        // seed of 3 grants 2 and returns true.
        return false;
    }

    public bool ShouldShowBoostReminder()
    {
        string currentLevel = Application.loadedLevelName;
        // Reminders apply only to an unlocked boost, on a level not yet completed, whose type is
        // the one the primary objective recommends.
        if (SharedManagers.levelManager.HasCompletedLevel(currentLevel) || !IsUnlocked())
        {
            return false;
        }

        LevelObjective levelObjective = Managers.objectivesManager.GetPrimaryObjective();
        if (boostType != levelObjective.recommendedBoostType)
        {
            return false;
        }
        
        int livesLost = PersistedDataManager.instance.GetLivesLostOnLevel(Application.loadedLevelName);
        // For example, with a frequency of 5, losing 5 or 10 lives returns true, while 0 or 7
        // returns false.
        if (livesLost > 0 && livesLost % reminderLossFrequency == 0)
        {
            return true;
        }

        return false;
    }

    public string GetABTestResourceID()
    {
        // No A/B resource ID is supplied.
        return null;
    }

    //Function that gets fired once when we receive our messages from A/B Test Management. This takes the messages those tests contain.
    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        //Create our value string which will later be filled by the dictionary request.
        string value = string.Empty;

        //If we receive a result, be sure to set our value to it.
        if (!variables.TryGetValue(abTestVariableKey, out value))
        {
            // If the key is missing, seedAmount is left unchanged.
            return;
        }

        //Convert the value as needed if overrides are required.
        ABTestManager.TryConvertValueAbsolute(value, ref seedAmount, 0);
    }
}
