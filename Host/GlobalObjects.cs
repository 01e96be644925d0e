// The "GlobalObjects" prefab (Resources.Load("GlobalObjects"), instantiated once by LevelMonitor.CreateGlobalObjects and
// kept across scenes): the SharedManagers object with its child managers (UIHelper opens the coin store), the
// MessageManager object (it opens the message center) and the sound engine object (tag "SoundEngine").
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class GlobalObjects
    {
        public const string ResourcePath = "GlobalObjects";

        public static GameObject Build()
        {
            GameObject root = Host.Build.Obj("GlobalObjects");
            BuildSharedManagers(root);
            BuildMessageManager(root);
            BuildSoundEngine(root);
            return root;
        }

        private static void BuildSharedManagers(GameObject root)
        {
            GameObject shared = Host.Build.Obj("SharedManagers", root);
            // Unity's script execution order puts the server tunables first, then SharedManagers, then the rest: here
            // the order in which the components are added (Awake follows it).
            shared.AddComponent<ServerTunablesManager>();
            SharedManagers sharedManagers = shared.AddComponent<SharedManagers>();
            sharedManagers.csvFiles = new TextAsset[0];

            LevelManager levelManager = Host.Build.Obj("LevelManager", shared).AddComponent<LevelManager>();
            levelManager.loadingSpinnerPrefab = Host.Build.Prefab(Prefabs.LoadingSpinner);
            levelManager.levelNames = Scenes.LevelInfos();
            levelManager.crewGateLevels = MapExtras.CrewGateLevels();
            levelManager.endOfGameDialogList = BoostsAndBoss.EndOfGameDialogs();

            Host.Build.Obj("ABTestManager", shared).AddComponent<ABTestManager>();
            // The "update required" alert's string keys (en.xml).
            AppInfoManager appInfo = Host.Build.Obj("AppInfoManager", shared).AddComponent<AppInfoManager>();
            appInfo.forceUpdateDialogTitle = "FORCE_UPDATE_TITLE";
            appInfo.forceUpdateDialogText = "FORCE_UPDATE_TEXT";
            Host.Build.Obj("TransactionManager", shared).AddComponent<TransactionManager>();
            Host.Build.Obj("iMFSManager", shared).AddComponent<iMFSManager>();

            GameObject metrics = Host.Build.Obj("Copernicus", shared);
            Copernicus copernicus = metrics.AddComponent<Copernicus>();
            copernicus.metricsServiceUrl = "https://copernicus.example/metrics";
            copernicus.product = "pegglemobile";
            copernicus.productVersion = "1.0";
            copernicus.platform = "android";
            copernicus.GameThrottleFile = "pegglemobile_android.json";
            copernicus.Jsonizer = metrics.AddComponent<CopernicusJsonAdapter>();

            Host.Build.Obj("MTXBundleManager", shared).AddComponent<MTXBundleManager>();
            Host.Build.Obj("AudioSourceMonitor", shared).AddComponent<AudioSourceMonitor>();
            BuildBoosts(shared);

            AdsMediatorManager ads = Host.Build.Obj("AdsMediatorManager", shared).AddComponent<AdsMediatorManager>();
            ads.superSonicAppKey_Android = "host-supersonic-app";
            ads.superSonicAdminUser_Android = "host";
            ads.adColonyAppId_Android = "host-adcolony-app";
            ads.adColonyVideoZoneId_Android = "host-video-zone";
            ads.adColonyV4VCZoneId_Android = "host-v4vc-zone";
            ads.useRewardVideos = true;

            Host.Build.Obj("AdsMissionControl", shared).AddComponent<AdsMissionControl>();
            Host.Build.Obj("IACCatalogManager", shared).AddComponent<IACCatalogManager>();
            Host.Build.Obj("TransactionDecider", shared).AddComponent<TransactionDecider>();
            Host.Build.Obj("UIHelper", shared).AddComponent<UIHelper>().storeFrontPrefab = Host.Build.Prefab(MapPrefabs.CoinStorePath);
            Host.Build.Obj("EventManager", shared).AddComponent<EventManager>();
        }

        // BoostManager.boosts is indexed by (int)Boost.BoostType: one Boost component per type, in the enum's order.
        private static void BuildBoosts(GameObject shared)
        {
            GameObject go = Host.Build.Obj("BoostManager", shared);
            BoostManager boostManager = go.AddComponent<BoostManager>();
            GameObject b = Host.Build.Obj("Boosts", go);
            boostManager.boosts = new Boost[]
            {
                b.AddComponent<ExtraGreenPegs>(),
                b.AddComponent<ExtraPurplePegs>(),
                b.AddComponent<SuperMaster>(),
                b.AddComponent<RainbowBall>(),
                b.AddComponent<TimeBombExtender>(),
                b.AddComponent<RingOfFire>(),
                b.AddComponent<ExtraBalls>(),
                b.AddComponent<SuperGuideBoost>(),
                b.AddComponent<ExtraBallsPointOfLoss>(),
                b.AddComponent<ExtraLivesDeferred>(),
                b.AddComponent<CrewGateDeferred>(),
                b.AddComponent<PyroBall>(),
                b.AddComponent<EggNet>(),
                b.AddComponent<UnlimitedLives>(),
                b.AddComponent<CoinsDeferred>(),
                b.AddComponent<BossBattleRetry>(),
            };
            foreach (Boost boost in boostManager.boosts)
            {
                boost.iconSpriteName = boost.boostType.ToString();
                boost.largeIconSpriteName = boost.boostType.ToString();
            }
            BoostsAndBoss.SetUpBoosts(boostManager);
        }

        // MessageManager and MessageLimitManager look each other up on the same object.
        private static void BuildMessageManager(GameObject root)
        {
            GameObject go = Host.Build.Obj("MessageManager", root);
            MessageManager messages = go.AddComponent<MessageManager>();
            messages.msgCenterDialogPrefab = Host.Build.Prefab(MapPrefabs.MessageCenterDialogPath);
            messages.selectorDialogPrefab = messages.selectorWithSearchDialogPrefab = Host.Build.Prefab(Services.FriendSelectorPath);
            MessageLimitManager limits = go.AddComponent<MessageLimitManager>();
            limits.messageCaps = new List<MessageTypeValueEntry>();
            limits.messageExpirations = new List<MessageTypeValueEntry>();
            limits.messagesPerFriendDaily = new List<MessageTypeValueEntry>();
        }

        private static void BuildSoundEngine(GameObject root)
        {
            GameObject go = Host.Build.Obj("SoundEngine", root);
            go.tag = "SoundEngine";
            MusicManager music = go.AddComponent<MusicManager>();
            // Steps between the notes of a scale (MusicManager adds them up from the key note).
            music.Scales = new List<string> { "Major:2 2 1 2 2 2 1", "Minor:2 1 2 2 1 2 2" };
            go.AddComponent<SoundBankManager>().globalSoundBanks = new List<string> { "Init.bnk", "Global.bnk" };
            go.AddComponent<MixManager>();
        }
    }
}
