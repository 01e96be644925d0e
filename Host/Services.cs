// The services and settings as the player meets them: what the screen shows of them (what the sound stand-in was told,
// the last address the game opened, the Facebook login, the local notifications scheduled, the debug displays' text),
// the level scene's debug displays (framerate, debug text), the friend selector prefab, and reaching an item by NAME#n or
// by its label (the debug menu's items are all "DebugButton(Clone)").
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Host
{
    public static class Services
    {
        public const string FriendSelectorPath = "Host/FriendSelectorDialog";
        public const string FriendRowPath = "Host/FriendSelectorRow";

        public static void RegisterPrefabs()
        {
            Prefabs.Register(FriendSelectorPath, FriendSelectorDialog);
            Prefabs.Register(FriendRowPath, FriendSelectorRow);
        }

        // The friend selector (MessageManager's selector prefabs; the stand-in's text field sends no change events, so the
        // one with search has no search field): the title, the friends' rows in a grid of a scroll view, select all, send,
        // a status line with OK, and Close.
        private static GameObject FriendSelectorDialog()
        {
            GameObject go = Prefabs.DialogRoot("FriendSelectorDialog");
            FriendSelectorDialog dialog = go.AddComponent<FriendSelectorDialog>();
            dialog.titleText = Build.Label(go, "Title");
            dialog.listContainer = Build.Obj("FriendList", go);
            dialog.listContainer.AddComponent<UIGrid>();
            dialog.listContainer.AddComponent<UIScrollView>();
            dialog.selectAllButton = Build.Button(go, "SelectAllButton", dialog, "OnSelectAllButtonRelease");
            dialog.selectAllButtonText = Build.Label(dialog.selectAllButton.gameObject, "SelectAllLabel");
            dialog.sendButton = Build.Button(go, "SendButton", dialog, "OnSendButtonRelease");
            dialog.confirmButton = Build.Button(go, "OkButton", dialog, "OnConfirmButtonRelease");
            dialog.closeButton = Build.Button(go, "CloseButton", dialog, "OnCloseButtonRelease");
            dialog.statusText = Build.Label(go, "Status");
            dialog.friendRowPrefab = Build.Prefab(FriendRowPath);
            return go;
        }

        // A friend's row: the name, the picture and the checkbox (ticked: every friend starts selected).
        private static GameObject FriendSelectorRow()
        {
            GameObject go = Build.Obj("FriendRow");
            FriendSelectorRow row = go.AddComponent<FriendSelectorRow>();
            row.friendName = Build.Label(go, "FriendName");
            row.friendPic = Build.Obj("FriendPic", go).AddComponent<UITexture>();
            GameObject checkbox = Build.Obj("FriendCheckbox", go);
            Build.Box(checkbox, 50f, 50f);
            row.checkbox = checkbox.AddComponent<UIToggle>();
            row.checkbox.value = true;
            row.checkbox.onChange.Add(new EventDelegate(row, "OnToggle"));
            return go;
        }
        public static void AppendScreen(StringBuilder sb)
        {
            if (AkSoundEngine.PostedEvents.Count > 0)
            {
                sb.Append("  sound: ").Append(AkSoundEngine.PostedEvents.Count).Append(" events, last ")
                    .Append(string.Join(", ", AkSoundEngine.PostedEvents.Skip(AkSoundEngine.PostedEvents.Count - 5)));
                sb.Append("; states ").Append(string.Join(", ", AkSoundEngine.States.Select(p => p.Key + "=" + p.Value)));
                sb.Append("; switches ").Append(string.Join(", ", AkSoundEngine.Switches.Select(p => p.Key + "=" + p.Value)));
                sb.Append("; rtpcs ").AppendLine(string.Join(", ", AkSoundEngine.RTPCValues.Select(p => p.Key + "=" + p.Value.ToString("0.##", CultureInfo.InvariantCulture))));
            }
            if (EngineLoop.OpenedUrls.Count > 0)
            {
                sb.Append("  opened: ").AppendLine(EngineLoop.OpenedUrls[EngineLoop.OpenedUrls.Count - 1]);
            }
            sb.Append("  facebook: ").AppendLine(FB.IsLoggedIn ? "logged in" : "logged out");
            foreach (string notification in LocalNotificationScheduler.Scheduled())
            {
                sb.Append("  notification ").AppendLine(notification);
            }
            // The friends' faces on the map's nodes.
            foreach (MetaMapFriendIndicator friend in Object.FindObjectsOfType<MetaMapFriendIndicator>())
            {
                sb.Append("  friend on ").Append(friend.transform.parent != null ? friend.transform.parent.name : "map")
                    .AppendLine(friend.picPlaceholder.renderer.material.mainTexture != null ? ": picture shown" : ": no picture");
            }
            // The debug menu's items by their labels (click LABEL).
            string[] debugItems = Object.FindObjectsOfType<DebugMenuManager>().Length == 0 ? new string[0] : Object.FindObjectsOfType<tk2dUIItem>()
                .Where(item => item.name == "DebugButton(Clone)").Select(item => "[" + item.GetComponentInChildren<tk2dTextMesh>().text + "]").ToArray();
            if (debugItems.Length > 0)
            {
                sb.Append("  debug menu: ").AppendLine(string.Join(" ", debugItems));
            }
            foreach (FramerateDisplay display in Object.FindObjectsOfType<FramerateDisplay>())
            {
                sb.Append("  framerate: ").AppendLine(display.text.text);
            }
            foreach (DebugDisplay display in Object.FindObjectsOfType<DebugDisplay>())
            {
                sb.Append("  debug: ").AppendLine(display.GetComponent<tk2dTextMesh>().text.Trim().Replace("\n", " | "));
            }
        }

        /// NAME#n: the n-th active object of that name (an instantiated one too); else NAME(Clone); else the active button
        /// or UI item whose label starts with the text.
        public static GameObject FindItem(string name)
        {
            int hash = name.LastIndexOf('#');
            int n;
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n))
            {
                string plain = name.Substring(0, hash);
                return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                    .Where(go => go.name == plain || go.name == plain + "(Clone)").Skip(n - 1).FirstOrDefault();
            }
            GameObject clone = GameObject.Find(name + "(Clone)");
            if (clone != null)
            {
                return clone;
            }
            foreach (Transform t in Object.FindObjectsOfType<Transform>())
            {
                if (t.GetComponent<tk2dUIItem>() == null && t.GetComponent<UIButton>() == null) continue;
                tk2dTextMesh text = t.GetComponentInChildren<tk2dTextMesh>();
                UILabel label = t.GetComponentInChildren<UILabel>();
                if ((text != null && text.text.StartsWith(name)) || (label != null && label.text.StartsWith(name))) return t.gameObject;
            }
            return null;
        }

        // The level's debug displays (hidden until their preference is on): the framerate in the top left corner, coloured
        // by its threshold, and the debug text.
        public static void BuildDebugDisplays(GameObject parent)
        {
            tk2dSprite sprite = Build.Sprite(parent, "FramerateDisplay", 0f, 0f, -2f);
            Build.Box(sprite.gameObject, 1f, 0.5f);
            FramerateDisplay framerate = sprite.gameObject.AddComponent<FramerateDisplay>();
            framerate.text = Build.Text(sprite.gameObject, "FramerateText");
            framerate.thresholds = new[]
            {
                new FramerateDisplayThreshold { minFramerate = 50f, color = Color.green },
                new FramerateDisplayThreshold { minFramerate = 25f, color = Color.yellow },
                new FramerateDisplayThreshold { minFramerate = 0f, color = Color.red },
            };
            Build.Text(parent, "DebugDisplay", "", -5f, 8f, -2f).gameObject.AddComponent<DebugDisplay>();
        }
    }
}
