/*
 * Reads game-data tunables that ServerTunablesManager holds, addressing them by slash-separated
 * paths under a top-level object. Three private walkers split the path and fetch the first segment
 * with QueryObject. They then descend through nested dictionaries and return the final value as a
 * list, a dictionary or its invariant-culture string; a missing key or a non-dictionary step
 * yields null. Most public getters format a path from a level, boost or gate name, fetch the
 * string and pass it to a TryToConvert helper, so callers get null for missing or unparseable
 * values instead of a default. A few methods instead read comma- and colon-separated strings into
 * message, bundle and offer tables, logging and returning early or skipping an entry when the data
 * is malformed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class GameDataTunables
{
    /// <summary>
    /// Resolves a path to a list value. A single-segment path returns null because only a nested
    /// key is read as a list, never a top-level object. A value of another type also gives null
    /// through the as-cast.
    /// </summary>
    private static List<object> QueryArrayByPath(string path)
    {
        // Only one leading slash is removed, so "/gameData/x" and "gameData/x" resolve alike.
        if (path.StartsWith("/"))
        {
            path = path.Substring(1);
        }

        string[] pathParts = path.Split('/');
        int PathLength = pathParts.Length;

        if (PathLength == 1)
        {
            return null;
        }

        // The first segment names a top-level tunables object, the loop walks the middle segments,
        // and the last one is left as the key to read; for "/gameData/iac/vsku" the walker
        // descends into iac and reads vsku.
        Dictionary<string, object> breadcrumb = ServerTunablesManager.QueryObject(pathParts[0]);

        for (int i = 1; i < PathLength - 1; i++)
        {
            if (breadcrumb != null && breadcrumb.ContainsKey(pathParts[i]))
            {
                object temp;
                breadcrumb.TryGetValue(pathParts[i], out temp);
                if (temp == null)
                {
                    return null;
                }
                breadcrumb = null;
                // A value that is not a dictionary becomes null here, which the final check turns
                // into a null result.
                breadcrumb = temp as Dictionary<string, object>;
            }
            else
            {
                return null;
            }
        }

        if ((breadcrumb != null) && breadcrumb.ContainsKey(pathParts[PathLength - 1]))
        {
            return breadcrumb[pathParts[PathLength - 1]] as List<object>;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same walk as QueryArrayByPath, but a single segment returns the top-level object itself and
    /// the last value is cast to a dictionary.
    /// </summary>
    private static Dictionary<string, object> QueryDictionaryByPath(string path)
    {
        if (path.StartsWith("/"))
        {
            path = path.Substring(1);
        }

        string[] pathParts = path.Split('/');
        int PathLength = pathParts.Length;

        if (PathLength == 1)
        {
            return ServerTunablesManager.QueryObject(pathParts[0]);
        }

        Dictionary<string, object> breadcrumb = ServerTunablesManager.QueryObject(pathParts[0]);

        for (int i = 1; i < PathLength - 1; i++)
        {
            if (breadcrumb != null && breadcrumb.ContainsKey(pathParts[i]))
            {
                object temp;
                breadcrumb.TryGetValue(pathParts[i], out temp);
                if (temp == null)
                {
                    return null;
                }
                breadcrumb = null;
                breadcrumb = temp as Dictionary<string, object>;
            }
            else
            {
                return null;
            }
        }

        if ((breadcrumb != null) && breadcrumb.ContainsKey(pathParts[PathLength - 1]))
        {
            return breadcrumb[pathParts[PathLength - 1]] as Dictionary<string, object>;
        }
        else
        {
            return null;
        }
    }
    
    /**
     * Returns raw string - no deserialization.
     */

    private static string QueryJSONValueByPath(string path)
    {
        if (path.StartsWith("/"))
        {
            path = path.Substring(1);
        }

        string[] pathParts = path.Split('/');
        int PathLength = pathParts.Length;

        if (PathLength == 1)
        {
            // A single segment is read as a top-level string with null as the fallback, so an
            // absent key comes back as null just like the deeper cases.
            return ServerTunablesManager.QueryString(pathParts[0], null);
        }

        Dictionary<string, object> breadcrumb = ServerTunablesManager.QueryObject(pathParts[0]);

        for (int i = 1; i < PathLength - 1; i++)
        {
            if (breadcrumb != null && breadcrumb.ContainsKey(pathParts[i]))
            {
                object temp;
                breadcrumb.TryGetValue(pathParts[i], out temp);
                if (temp == null)
                {
                    return null;
                }
                breadcrumb = null;
                breadcrumb = temp as Dictionary<string, object>;
            }
            else
            {
                return null;
            }
        }

        if ((breadcrumb != null) && breadcrumb.ContainsKey(pathParts[PathLength - 1]))
        {
            // The leaf is formatted with the invariant culture, so a number keeps a '.' decimal
            // point and a bool becomes "True" or "False", which the TryToConvert helpers parse
            // back; a fractional number makes the int helper return null.
            return Convert.ToString(breadcrumb[pathParts[PathLength - 1]], CultureInfo.InvariantCulture);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Null and unparseable text both map to null, so callers cannot tell a missing tunable from a
    /// malformed one. Int32.TryParse here uses the current culture and integer style, so "12" gives
    /// 12 while "12.5" gives null.
    /// </summary>
    private static int? TryToConvertStringToInt(string intStr)
    {
        if (intStr == null)
        {
            return null;
        }

        int intVal;
        bool result = Int32.TryParse(intStr, out intVal);

        if (result)
        {
            return intVal;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Accepts "true" or "false" in any letter case, which matches what Convert.ToString produces
    /// for a stored bool.
    /// </summary>
    private static bool? TryToConvertStringToBool(string boolStr)
    {
        if (boolStr == null)
        {
            return null;
        }

        bool boolVal;
        bool result = Boolean.TryParse(boolStr, out boolVal);

        if (result)
        {
            return boolVal;
        }
        else
        {
            return null;
        }
    }

    private static float? TryToConvertStringToFloat(string floatStr)
    {
        if (floatStr == null)
        {
            return null;
        }

        float floatVal;
        // Parsed with the invariant culture, so "0.75" reads as 0.75 whatever the device locale,
        // matching how QueryJSONValueByPath formatted it.
        bool result = float.TryParse(floatStr, NumberStyles.Float, CultureInfo.InvariantCulture, out floatVal);

        if (result)
        {
            return floatVal;
        }
        else
        {
            return null;
        }
    }

    public static bool IsGameDataTunablesEnabled()
    {
        // Falls back to false when the gameDataEnabled flag is absent.
        return ServerTunablesManager.QueryBool("gameDataEnabled", false);
    }

    public static void GetLevelRegPegObjective(string levelName, out int? orangePegs)
    {
        // Reads the redPegCount key under the level's objective entry; orangePegs is null when the
        // level has no entry or the value is not an integer.
        string path = string.Format("/gameData/objectives/data/{0}/redPegCount", levelName);
        string val = QueryJSONValueByPath(path);
        orangePegs = TryToConvertStringToInt(val);
    }

    public static void GetLevelStyleShotObjective(string levelName, out int? styleShots)
    {
        string path = string.Format("/gameData/objectives/data/{0}/styleShotCount", levelName);
        string val = QueryJSONValueByPath(path);
        styleShots = TryToConvertStringToInt(val);
    }
    
    public static void GetLevelScoreThreshold(string levelName, out int? score)
    {
        string path = string.Format("/gameData/objectives/data/{0}/scoreThreshold", levelName);
        string val = QueryJSONValueByPath(path);
        score = TryToConvertStringToInt(val);
    }
    
    public static void GetLevelShotCount(string levelName, out int? shotCount)
    {
        // Shot counts sit directly under the level name, one level shallower than the objective
        // keys.
        string path = string.Format("/gameData/shotCounts/data/{0}", levelName);
        string val = QueryJSONValueByPath(path);
        shotCount = TryToConvertStringToInt(val);
    }
    
    public static void GetBoostSeededAmmount(string boostType, out int? amount)
    {
        string path = string.Format("/gameData/boosts/data/{0}/seededAmount", boostType);
        string val = QueryJSONValueByPath(path);
        amount = TryToConvertStringToInt(val);
    }

    public static void GetExtraBoostSeededAmmount(string boostType, string levelName, bool firstAttempt, out int? amount)
    {
        // The firstAttempt flag acts as a filter: when it is present and differs from the caller's
        // firstAttempt, no extra amount applies. A stored true with an argument of false gives a
        // null amount. When the flag is missing or unparseable, the amount is read regardless.
        string path = string.Format("/gameData/boosts/data/{0}/extraSeededAmount/{1}/firstAttempt", boostType, levelName);
        string val = QueryJSONValueByPath(path);
        bool? enabled = TryToConvertStringToBool(val);
        if (enabled.HasValue && (enabled.Value != firstAttempt))
        {
            amount = null;
            return;
        }

        path = string.Format("/gameData/boosts/data/{0}/extraSeededAmount/{1}/amount", boostType, levelName);
        val = QueryJSONValueByPath(path);
        amount = TryToConvertStringToInt(val);
    }
    
    public static void IsCrewGateEnabled(string crewGateName, out bool? enabled)
    {
        string path = string.Format("/gameData/crewGates/data/{0}/enabled", crewGateName);
        string val = QueryJSONValueByPath(path);
        enabled = TryToConvertStringToBool(val);
    }
    
    public static void IsCrewGateTimerShown(string crewGateName, out bool? showTimer)
    {
        string path = string.Format("/gameData/crewGates/data/{0}/showTimer", crewGateName);
        string val = QueryJSONValueByPath(path);
        showTimer = TryToConvertStringToBool(val);
    }
    
    public static void GetCrewGateRequiredFriendsNumber(string crewGateName, out int? requiredFriends)
    {
        string path = string.Format("/gameData/crewGates/data/{0}/numOfRequiredUsers", crewGateName);
        string val = QueryJSONValueByPath(path);
        requiredFriends = TryToConvertStringToInt(val);
    }
    
    public static void GetCrewGateTimerDurationInHours(string crewGateName, out int? duration)
    {
        string path = string.Format("/gameData/crewGates/data/{0}/timerDurationInHours", crewGateName);
        string val = QueryJSONValueByPath(path);
        duration = TryToConvertStringToInt(val);
    }
    
    public static void GetCrewGateBundleID(string crewGateName, out string bundleID)
    {
        string path = string.Format("/gameData/crewGates/data/{0}/bundleID", crewGateName);
        string val = QueryJSONValueByPath(path);
        // The raw string is passed through unparsed; it is null when the gate or key is absent.
        bundleID = val;
    }


    
    public static void GetMasterHeartWarningLevelCount(out int? levelCount)
    {
        string path = string.Format("/gameData/metamap/data/masterHeartWarningLevelCount");

        string val = QueryJSONValueByPath(path);
        levelCount = TryToConvertStringToInt(val);
    }

    public static void GetBossBattleDetails(string levelName, 
                                            out float? coinFlip, 
                                            out int? iterations, 
                                            out float? fraction)
    {
        // The three values are read independently, so any of them can be null while the others are
        // set.
        string path = string.Format("/gameData/bossBattles/data/{0}/coinFlip", levelName);
        string val = QueryJSONValueByPath(path);
        coinFlip = TryToConvertStringToFloat(val);

        path = string.Format("/gameData/bossBattles/data/{0}/refinementIterations", levelName);
        val = QueryJSONValueByPath(path);
        iterations = TryToConvertStringToInt(val);

        path = string.Format("/gameData/bossBattles/data/{0}/RefinementQualityFraction", levelName);
        val = QueryJSONValueByPath(path);
        fraction = TryToConvertStringToFloat(val);
    }

    public static void IsBossBattleWarningEnabled(string levelName, out bool? enabled)
    {
        string path = string.Format("/gameData/bossBattles/data/{0}/warningEnabled", levelName);
        string val = QueryJSONValueByPath(path);
        enabled = TryToConvertStringToBool(val);
    }

    public static void IsBossRebattleEnabled(string levelName, out bool? enabled)
    {
        string path = string.Format("/gameData/bossBattles/data/{0}/rebattleEnabled", levelName);
        string val = QueryJSONValueByPath(path);
        enabled = TryToConvertStringToBool(val);
    }

    public static void GetCuratedRandomnessData(string levelName, out int? reserveRedPegs,
                                                out int? minRedPegs, out int? maxRedPegs,
                                                out int? minGreenPegs, out int? maxGreenPegs)
    {
        // Each of the five counts is looked up on its own, so a caller can get a mix of values and
        // nulls when only some keys exist under the level.
        string path = string.Format("/gameData/curatedRandomness/data/{0}/reserveRedPegs", levelName);
        string val = QueryJSONValueByPath(path);
        reserveRedPegs = TryToConvertStringToInt(val);

        path = string.Format("/gameData/curatedRandomness/data/{0}/minRedPegs", levelName);
        val = QueryJSONValueByPath(path);
        minRedPegs = TryToConvertStringToInt(val);

        path = string.Format("/gameData/curatedRandomness/data/{0}/maxRedPegs", levelName);
        val = QueryJSONValueByPath(path);
        maxRedPegs = TryToConvertStringToInt(val);

        path = string.Format("/gameData/curatedRandomness/data/{0}/minGreenPegs", levelName);
        val = QueryJSONValueByPath(path);
        minGreenPegs = TryToConvertStringToInt(val);

        path = string.Format("/gameData/curatedRandomness/data/{0}/maxGreenPegs", levelName);
        val = QueryJSONValueByPath(path);
        maxGreenPegs = TryToConvertStringToInt(val);
    }

    public static string GetStageRemixWeights(string levelName, string abTestGroup)
    {
        // The A/B test group comes before the level name in the path, so weights are grouped per
        // test group; the string is returned without parsing.
        string path = string.Format("/gameData/stageRemix/data/{0}/{1}", abTestGroup, levelName);
        string val = QueryJSONValueByPath(path);
        return val;
    }

    /// <summary>
    /// Fills per-message-type tables from parallel comma-separated strings, then reads three scalar
    /// limits. An early return on a missing field or a length mismatch leaves that argument and
    /// every later one at whatever the caller passed in. The dictionaries must be non-null because
    /// entries are assigned by indexer.
    /// </summary>
    public static void GetMessageSettings(ref Dictionary<string, int> capDict,
                                          ref Dictionary<string, int> expiryDict,
                                          ref Dictionary<string, int> limitsPerFriendDict,
                                          ref int maxMessagesShown,
                                          ref int maxGrantsAcceptedPerDay,
                                          ref int maxRequestsAcceptedPerDay)
    {
        string[] msgTypes = null;
        string[] caps = null;
        string[] expiries = null;
        string[] limitsPerFriend = null;

        string path = "/gameData/messageCenter/data/msgTypes";
        string val = QueryJSONValueByPath(path);
        if (val != null)
        {
            msgTypes = val.Split(',');
        }
        else
        {
            PDebug.Log("Message Type Filed Is Missing");
            return;
        }

        path = "/gameData/messageCenter/data/caps";
        val = QueryJSONValueByPath(path);
        if (val != null)
        {
            caps = val.Split(',');
            // Every list needs one entry per message type. Expiries and limits are compared with
            // caps, which already matches msgTypes, so all four end up the same length.
            if (caps.Length != msgTypes.Length)
            {
                PDebug.Log("Length Mismatch");
                return;
            }
        }
        else
        {
            PDebug.Log("Message Caps Filed Is Missing");
            return;
        }

        path = "/gameData/messageCenter/data/expiries";
        val = QueryJSONValueByPath(path);
        if (val != null)
        {
            expiries = val.Split(',');
            if (caps.Length != expiries.Length)
            {
                PDebug.Log("Length Mismatch");
                return;
            }
        }
        else
        {
            PDebug.Log("Message Expiration Filed Is Missing");
            return;
        }

        path = "/gameData/messageCenter/data/limitsPerFriend";
        val = QueryJSONValueByPath(path);
        if (val != null)
        {
            limitsPerFriend = val.Split(',');
            if (caps.Length != limitsPerFriend.Length)
            {
                PDebug.Log("Length Mismatch");
                return;
            }
        }
        else
        {
            PDebug.Log("Message Expiration Filed Is Missing");
            return;
        }
        

        // Position ii links the lists: with msgTypes "gift,ask" and caps "5,3", capDict["gift"]
        // becomes 5 and capDict["ask"] becomes 3. A non-numeric entry stores 0 because TryParse
        // writes 0 on failure. A repeated type name keeps the values from its later index.
        for (int ii = 0; ii < caps.Length; ii++)
        {
            int cap;
            Int32.TryParse(caps[ii], out cap);
            capDict[msgTypes[ii]] = cap;

            int expiry;
            Int32.TryParse(expiries[ii], out expiry);
            expiryDict[msgTypes[ii]] = expiry;

            int limitPerFriend;
            Int32.TryParse(limitsPerFriend[ii], out limitPerFriend);
            limitsPerFriendDict[msgTypes[ii]] = limitPerFriend;
        }

        // Each scalar limit keeps the caller's value when its text does not parse, but a missing
        // field returns at once and skips the limits after it.
        path = "/gameData/messageCenter/data/maxMessagesShown";
        val = QueryJSONValueByPath(path);
        int maxMsgsShown;
        bool didParse;
        if (val != null)
        {
            didParse = Int32.TryParse(val, out maxMsgsShown);
            if (didParse)
            {
                maxMessagesShown = maxMsgsShown;    
            }
        }
        else
        {
            PDebug.Log("Max Messages Shown Field Is Missing");
            return;
        }

        path = "/gameData/messageCenter/data/maxGrantsAcceptedPerDay";
        val = QueryJSONValueByPath(path);
        if (val != null)
        {
            didParse = Int32.TryParse(val, out maxMsgsShown);
            if (didParse)
            {
                maxGrantsAcceptedPerDay = maxMsgsShown;    
            }
        }
        else
        {
            PDebug.Log("Max Grants Field Is Missing");
            return;
        }

		path = "/gameData/messageCenter/data/maxRequestsAcceptedPerDay";
        val = QueryJSONValueByPath(path);
        if (val != null)
        {
            didParse = Int32.TryParse(val, out maxMsgsShown);
            if (didParse)
            {
                maxRequestsAcceptedPerDay = maxMsgsShown;    
            }
        }
        else
        {
            PDebug.Log("Max Requests Field Is Missing");
            return;
        }
    }

    /// <summary>
    /// Builds bundle definitions from gameData/mtxBundles, where each entry holds an sku_android
    /// SKU and a contents string of ID:quantity pairs separated by commas. The first pair becomes
    /// the primary offer and the rest fill bonusOffers in order. Bundles without the Android key
    /// are skipped silently, and unparseable ones are logged and left out. Any exception, such as a
    /// failed cast or a missing contents key, is caught once for the whole method, which ends the
    /// loop and returns the list built so far.
    /// </summary>
    public static List<MTXBundle> GetBundleSKUDefinitions()
    {
        List<MTXBundle> bundles = null;

        try 
        {
            Dictionary<string, object> gameData = ServerTunablesManager.QueryObject("gameData");
            if (gameData != null)
            {
                Dictionary<string, object> mtxBundles = null;
                object temp;
                gameData.TryGetValue("mtxBundles", out temp);
                mtxBundles = (Dictionary<string, object>)temp;

                string platformKey;

                platformKey = "sku_android";
                if (mtxBundles != null)
                {
                    bundles = new List<MTXBundle>(mtxBundles.Count);

                    foreach (string bundleID in mtxBundles.Keys)
                    {
                        MTXBundle bundleDef = new MTXBundle();
                        bundleDef.bundleID = bundleID;

                        temp = mtxBundles[bundleID];
                        Dictionary<string, object> bundleInfo = (Dictionary<string, object>)temp;

                        string sku = string.Empty;
                        if (bundleInfo.ContainsKey(platformKey))
                        {
                            sku = (string)bundleInfo[platformKey];
                        }
                        else
                        {
                            continue;
                        }
                        bundleDef.sku = sku;

                        string contents = (string)bundleInfo["contents"];
                        string[] itemDefs = contents.Split(',');
                        int itemCount = itemDefs != null ? itemDefs.Length : 0;
                        bool isParsed = true;

                        if (itemCount == 0)
                        {
                            isParsed = false;
                        }
                        else
                        {
                            for (int ii = 0; ii < itemCount; ii++)
                            {
                                string itemDef = itemDefs[ii];
                                // Each item must be exactly one ID and one quantity; "X:2:1" or a
                                // bare "X" rejects the whole bundle.
                                string[] parts = itemDef.Split(':');
                                if ((parts == null) || (parts.Length != 2))
                                {
                                    isParsed = false;
                                    break;
                                }

                                MTXBundleItem newOffer = new MTXBundleItem();
                                
                                try 
                                {
                                    // Enum.Parse needs the text to match a StoreItemID member name
                                    // or number, and Int32.Parse rejects a non-integer quantity;
                                    // either failure discards the bundle.
                                    newOffer.itemID = (StoreItemID)System.Enum.Parse(typeof(StoreItemID), parts[0]);
                                    newOffer.quantity = Int32.Parse(parts[1]);
                                }
                                catch
                                {
                                    isParsed = false;
                                    break;
                                }

                                if (ii == 0)
                                {
                                    bundleDef.primaryOffer = newOffer;
                                }
                                else
                                {
                                    if (bundleDef.bonusOffers == null)
                                    {
                                        // Sized for every item but the primary, so contents with
                                        // three items gives a two-slot array filled at ii - 1.
                                        bundleDef.bonusOffers = new MTXBundleItem[itemCount - 1];
                                    }

                                    bundleDef.bonusOffers[ii - 1] = newOffer;
                                }
                            }

                            if (isParsed)
                            {
                                bundles.Add(bundleDef);
                            }
                            else
                            {
                                PDebug.LogError("Unparseable bundle def for bundleID " + bundleID + ": " + contents);
                            }
                        }
                    }
                }
                else
                {
                    PDebug.Log("Missing gameData/mtxBundles dictionary");
                }
            }
            else
            {
                PDebug.Log("Missing gameData dictionary");   
            }
        }
        catch
        {
            PDebug.LogError("Uncaught error reading mtx bundles");
        }

        return bundles;
    }


    /// <summary>
    /// Adds, per level, the loss-count thresholds and bundle IDs that trigger a bundle offer for
    /// the given store item. Each level's entry is a string such as "2:idA,5:idB", read as
    /// numberOfLosses then bundleID. Entries are keyed in offersByLevel by the level index from the
    /// level manager. The caller's dictionary is added to, not cleared.
    /// </summary>
    public static void GetBundleOffers(StoreItemID itemID, ref SortedDictionary<int, List<MTXBundleOfferDefinition>> offersByLevel)
    {
        string itemKey = string.Empty;
        // Only three item IDs map to an offer-flow key, and each switches to its Alternate variant
        // when MTXBundleManager.useAlternateSKUs is set; any other ID leaves itemKey empty.
        switch (itemID)
        {
            case StoreItemID.EggNet:
                itemKey = "eggNetBundleOfferFlow";
                if (MTXBundleManager.useAlternateSKUs)
                {
                    itemKey = "eggNetBundleOfferFlowAlternate";
                }
                break;

            case StoreItemID.TimeBombExtender:
                itemKey = "timeBombBundleOfferFlow";
                if (MTXBundleManager.useAlternateSKUs)
                {
                    itemKey = "timeBombBundleOfferFlowAlternate";
                }
                break;

            case StoreItemID.MoreBallsPointOfLoss:
                itemKey = "moreBallsBundleOfferFlow";
                if (MTXBundleManager.useAlternateSKUs)
                {
                    itemKey = "moreBallsBundleOfferFlowAlternate";
                }
                break;
        }

        try
        {
            Dictionary<string, object> gameData = ServerTunablesManager.QueryObject("gameData");
            if (gameData != null)
            {
                LevelManager levelMan = SharedManagers.levelManager;
                Dictionary<string, object> offers = null;
                object temp;
                gameData.TryGetValue(itemKey, out temp);
                offers = (Dictionary<string, object>)temp;
                if (offers != null)
                {
                    foreach (string levelName in offers.Keys)
                    {
                        List<MTXBundleOfferDefinition> newOffers = new List<MTXBundleOfferDefinition>();
                        string offerDef = (string)offers[levelName];
                        string[] offerDefs = offerDef.Split(',');
                        bool isParsed = true;

                        int offerDefCount = offerDefs != null ? offerDefs.Length : 0;
                        if (offerDefCount == 0)
                        {
                            continue;
                        }

                        for (int ii = 0; ii < offerDefCount; ii++)
                        {
                            string def = offerDefs[ii];
                            string[] parts = def.Split(':');
                            if ((parts == null) || (parts.Length != 2))
                            {
                                isParsed = false;
                                break;
                            }

                            MTXBundleOfferDefinition offerDef2 = new MTXBundleOfferDefinition();

                            try
                            {
                                // Only the loss count is parsed; the bundle ID is stored as text
                                // and is not checked against the bundle definitions here.
                                offerDef2.numberOfLosses = Int32.Parse(parts[0]);
                                offerDef2.bundleID = parts[1];
                            }
                            catch
                            {
                                isParsed = false;
                                break;
                            }

                            newOffers.Add(offerDef2);
                        }

                        if (isParsed)
                        {
                            // SortedDictionary.Add throws on a duplicate key. A level whose index
                            // is already present therefore ends processing through the outer catch
                            // and its error log.
                            offersByLevel.Add(levelMan.GetLevelIndex(levelName), newOffers);
                        }
                        else
                        {
                            PDebug.LogError("Unparseable bundle offer for level " + levelName + ": " + offerDef);
                        }
                    }
                }
                else
                {
                    PDebug.Log("Missing gameData/" + itemKey + " dictionary");   
                }
            }
            else
            {
                PDebug.Log("Missing gameData dictionary");   
            }
        }
        catch
        {
            PDebug.LogError("Uncaught error reading mtx bundle offers");
        }
    }



    public static void GetBaddieCount(string levelName, out int? number)
    {
        string path = string.Format("/gameData/baddieCount/data/{0}", levelName);
        string val = QueryJSONValueByPath(path);
        number = TryToConvertStringToInt(val);
    }

    public static void IsBucketEnabled(string levelName, out bool? enabled)
    {
        // Null rather than false when the level has no bucket entry, which leaves the fallback to
        // the caller.
        string path = string.Format("/gameData/bucket/data/{0}/enabled", levelName);
        string val = QueryJSONValueByPath(path);
        enabled = TryToConvertStringToBool(val);
    }

    public static void GetBucketScale(string levelName, out float? scale)
    {
        string path = string.Format("/gameData/bucket/data/{0}/scale", levelName);
        string val = QueryJSONValueByPath(path);
        scale = TryToConvertStringToFloat(val);
    }

    public static Dictionary<string,string> GetSkuTable()
    {
        string path = "/gameData/iac/skuMapping/Android";

        Dictionary<string, object> skuTableRaw = QueryDictionaryByPath(path);

        if (skuTableRaw == null) 
        {
            return null;
        }

        // Values are flattened with ToString, so numeric entries become strings too; keys are kept
        // as they are.
        return skuTableRaw.ToDictionary(
            k => k.Key,
            k => k.Value.ToString()
        );
    }

    public static List<object> GetVSkuItems()
    {
        string path = "/gameData/iac/vsku";
        // Null when the key is missing or its value is not a list.
        List<object> skuList = QueryArrayByPath(path);

        return skuList;
    }

    public static List<object> GetSaleItems()
    {
        string path = "/gameData/iac/sale";
        List<object> saleList = QueryArrayByPath(path);
        return saleList;
    }

    public static List<object> GetCoinStoreItems()
    {
        string path = "/gameData/iac/storeItems";
        List<object> saleList = QueryArrayByPath(path);
        return saleList;
    }

    public static Dictionary<string, object> GetSaleTimerDef()
    {
        string path = "/gameData/iac/saleTimer";
        Dictionary<string, object> saleDef = QueryDictionaryByPath(path);
        return saleDef;
    }

    public static Dictionary<string, object> GetEventsData()
    {
        // The event configs come back as the nested dictionary for the caller to interpret.
        Dictionary<string, object> eventsDef = QueryDictionaryByPath("/gameData/events/eventConfigs");
        return eventsDef;
    }

    public static bool GetEventsEnabled()
    {
        // Convert to bool from JSON-style stringified bool
        string eventsEnabled = QueryJSONValueByPath("/gameData/events/enableFeature");

        // Only a parsed true enables events; a missing or unparseable flag counts as off.
        bool? val = TryToConvertStringToBool(eventsEnabled);
        return (val.HasValue && val.Value == true);
    }
}
