// The "metamap" scene: the MetaMapMonitor (which creates the global objects), the main camera, the map (a pannable
// background whose map root holds one node a level, tag "meta_map_node"), the map UI controller with its HUD prefabs,
// and the MetaMapManager object (age gate prefabs, player indicator, node effects).
using UnityEngine;
using TouchScript.Gestures;

namespace Host
{
    public static class MetaMapScene
    {
        /// Node spacing on the map, in world units.
        private const float NodeStep = 3f;

        public static void Build()
        {
            Host.Build.Obj("MetaMapMonitor").AddComponent<MetaMapMonitor>();
            Scenes.MainCamera();

            // The map: the background catches pans; the map root moves with them and holds the nodes. The nodes come
            // before the MetaMapManager so that an always-unlocked node has unlocked itself when the manager starts.
            GameObject background = Host.Build.Obj("MapBackground", null, 0f, 0f, 1f);
            Host.Build.Box(background, 11.4f, 40f);
            background.AddComponent<PanGesture>();
            GameObject mapRoot = Host.Build.Obj("MapRoot", background);
            MetaMapBackgroundController backgroundController = background.AddComponent<MetaMapBackgroundController>();
            backgroundController.mapRoot = mapRoot;

            float y = -6f;
            foreach (string scene in Scenes.MapNodes)
            {
                Node(mapRoot, scene, y, scene == Scenes.TutorialLevel);
                y += NodeStep;
            }

            GameObject ui = Host.Build.Obj("MetaMapUI", null, 0f, 0f, -1f);
            MetaMapUIController uiController = ui.AddComponent<MetaMapUIController>();
            uiController.notificationTextMesh = Host.Build.Text(ui, "Notification");
            uiController.inputBlocker = Host.Build.Inactive(Host.Build.Obj("InputBlocker", ui));
            Host.Build.Box(uiController.inputBlocker, 20f, 40f);
            uiController.hudPrefabWithoutCoins = Host.Build.Prefab(Prefabs.MapHud);
            uiController.hudPrefabWithCoins = Host.Build.Prefab(Prefabs.MapHudWithCoins);
            uiController.lifeBankDialogPrefab = Host.Build.Prefab(DialogPrefabs.LifeBankDialog);
            uiController.facebookLoginDialogPrefab = Host.Build.Prefab(MapPrefabs.FacebookLoginDialogPath);
            MapExtras.Build(mapRoot, uiController);

            Host.Build.Obj("DeepLinkController").AddComponent<DeepLinkController>();

            GameObject manager = Host.Build.Obj("MetaMapManager");
            // CrewGateManager starts before MetaMapManager, which asks it about the crew gates.
            manager.AddComponent<CrewGateManager>();
            manager.AddComponent<MetaMapFriendDataManager>();
            MetaMapManager metaMap = manager.AddComponent<MetaMapManager>();
            manager.AddComponent<tk2dUIManager>();
            manager.AddComponent<Audio_MetaMapManager>().mapRoot = mapRoot;
            metaMap.AgeGatePrefabs = new[] { Host.Build.Prefab(Prefabs.AgeGateCoppa), Host.Build.Prefab(Prefabs.AgeGateTerms) };
            metaMap.indicatorPrefab = Host.Build.Prefab(Prefabs.MapIndicator);
            metaMap.uiController = uiController;
            metaMap.backgroundController = backgroundController;
            metaMap.levelTweenTime = 1f;
            metaMap.nodeEffectOffset = new Vector3(0f, 0f, -0.1f);
            metaMap.bossNodeEffectOffset = new Vector3(0f, 0f, -0.1f);
            metaMap.normalNodeEffectPrefab = Host.Build.Prefab(Prefabs.NodeEffect);
            metaMap.bossNodeEffectPrefab = Host.Build.Prefab(Prefabs.NodeEffect);
            metaMap.unlockNormalNodeEffectPrefab = Host.Build.Prefab(Prefabs.NodeEffect);
            metaMap.unlockBossNodeEffectPrefab = Host.Build.Prefab(Prefabs.NodeEffect);
        }

        // A level node: its locked sprite (tap and pan gestures, disabled by the node), its unlocked button (the
        // 2D Toolkit item that MetaMapClickable listens to, named after the level so that "click level001" plays it),
        // the level number, three stars and the friends' pictures.
        private static void Node(GameObject mapRoot, string scene, float y, bool alwaysUnlocked)
        {
            GameObject go = Host.Build.Obj("Node " + scene, mapRoot, 0f, y);
            go.tag = "meta_map_node";

            GameObject locked = Host.Build.Sprite(go, scene + " locked").gameObject;
            Host.Build.Box(locked, 1.5f, 1.5f);
            locked.AddComponent<TapGesture>();
            locked.AddComponent<PanGesture>();

            tk2dUIItem button = Host.Build.Item(go, scene, 0f, 0f, 1.5f, 1.5f);
            Host.Build.AddSprite(button.gameObject);
            button.gameObject.AddComponent<PanGesture>();

            MetaMapNode node = go.AddComponent<MetaMapNode>();
            node.levelSceneName = scene;
            node.alwaysUnlocked = alwaysUnlocked;
            node.text = Scenes.NodeText(scene);
            node.nodeType = Boards.Find(scene).bossBattle ? MetaMapNodeType.BossBattle : MetaMapNodeType.Level;
            node.lockedSprite = locked;
            node.unlockedSprite = button.gameObject;
            node.textMesh = Host.Build.Text(go, scene + " number", node.text, 0f, 0f, -0.1f);
            node.starSprites = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                node.starSprites[i] = Host.Build.Inactive(Host.Build.Sprite(go, scene + " star " + (i + 1), -0.5f + 0.5f * i, -0.9f).gameObject);
            }
            node.nodeButtons = new MetaMapNodeButton[0];
            node.friendPicPrefab = Host.Build.Prefab(MapPrefabs.FriendIndicatorPath);
            node.expandedFriendPicPrefab = node.friendPicPrefab;
            node.maxFriendsDisplayed = 3;
        }
    }
}
