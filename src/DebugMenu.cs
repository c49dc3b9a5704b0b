/*
 * An in-game debug window, toggled by the DebugMenu input action, which also requests the cursor
 * while it is shown. OnGUI draws it through GUI.Window with RootWindow as the content callback.
 * RootWindow lays out two columns of boxed sections (teleport, HP, options, items, time, level)
 * and then pages through any CustomDebugSection entries. Each section reads the local player or a
 * manager singleton and acts as soon as a button is pressed during the IMGUI pass. The nested
 * Vertical and Horizontal types let using blocks pair each GUILayout Begin call with its End.
 */
using System;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.InputSystem;

//debug menu!
public class DebugMenu : MonoBehaviour
{
    /// <summary>
    /// Static, so visibility can be read without a reference to the component; Update flips it and
    /// OnGUI checks it.
    /// </summary>
    public static bool ShowDebugMenu = false;
    /// <summary>
    /// Set in OnEnable, so it points to whichever DebugMenu was enabled most recently.
    /// </summary>
    public static DebugMenu instance;

    private InputAction debugMenuToggleAction;

    private Rect windowPos;
    private string durabilityText = "1";

    //storage for setting hp text
    private string setHpText;
    //storage for item text
    private string itemIdText;

    private void OnEnable()
    {
        instance = this;

        debugMenuToggleAction = InputSystem.actions.FindAction("DebugMenu");
        // Initial placement and size; after that, OnGUI stores back the rect returned by
        // GUI.Window, which includes drags.
        windowPos = new Rect(new Vector2(100, 100), new Vector2(600, 800));
    }

    private void Update()
    {
        if (debugMenuToggleAction.WasPressedThisFrame())
        {
            ShowDebugMenu = !ShowDebugMenu;
            // Passes this component as the requester, so the cursor request follows the menu's
            // visibility.
            CursorManager.SetCursorRequested(this, ShowDebugMenu);

        }
    }
    private void OnGUI()
    {
        if (!ShowDebugMenu)
            return;

        // Window id 0; the returned rect carries drags made through GUI.DragWindow into windowPos
        // for the next frame.
        windowPos = GUI.Window(0, windowPos, RootWindow, "Debug Menu");
    }

    void SectionTP()
    {
        // Returns early when there is no local player, so no teleport buttons are drawn.
        var me = PControllerManager.me;
        if (!me)
            return;
        GUILayout.Label("Teleport To");

        foreach (var tpTarget in DebugTPTarget.targets)
            if (GUILayout.Button("Spot: " + tpTarget.gameObject.name))
                me.TeleportTo(tpTarget.transform.position);

        // Every sub gets a button; after a press, the break stops drawing the remaining sub
        // buttons for this pass.
        foreach (var targ in SubBehaviour.idToSub.Values)
            if (GUILayout.Button($"Sub: {targ.id.Value} {targ.debug_label.Value}")) 
                {me.TeleportTo(targ.transform.position);
                break;}

        // Only other players' bodies are listed; the owned body is skipped.
        foreach (var targ in PControllerManager.ALL_PLAYER_BODIES)
            if (!targ.IsOwner)
                if (GUILayout.Button($"{targ.name}"))
                    me.TeleportTo(targ.transform.position);
    }

    void SectionHP()
    {
        var me = PControllerManager.me;
        if (!me)
            return;
        var hp = me.GetComponent<Health>();
        if (hp == null)
            return;

        GUILayout.Label("HP");
        GUILayout.Label($"HP: {hp.hp.Value}");

        using (new Horizontal())
        {
            // Heal passes a negative hit of the full max HP, Damage takes 10% of max rounded (a
            // max of 50 gives 5), and Die deals exactly the current HP.
            if (GUILayout.Button("Heal"))
                hp.TakeHit(-hp.maxHp.Value);
            if (GUILayout.Button("Damage"))
                hp.TakeHit(Mathf.RoundToInt(hp.maxHp.Value*0.1f));
            if (GUILayout.Button("Die"))
                hp.TakeHit(hp.hp.Value);
        }

        using (new Horizontal())
        {
            GUILayout.Label("Set hp:");
            setHpText = GUILayout.TextField(setHpText, GUILayout.Width(60));
            // The Set button appears only while the text parses as an integer.
            if (Int32.TryParse(setHpText, out int v))
            {
                if (GUILayout.Button("Set"))
                    hp.SetHP(v);
            }
        }
    }

    void SectionLevelMgr()
    {
        GUILayout.Label($"LTM.activeLevelId: {LevelTransitionManager.instance.activeLevelId.Value}");
    }

    void SectionItems()
    {
        var me = P_PlayerInvController.me;
        if (!me)
            return;

        GUILayout.Label("Items");

        // Set only when a spawn button was pressed this pass, and acted on after the layout groups
        // have closed.
        Item itemToSpawn = null;

        using (new Horizontal())
        {
            GUILayout.Label("Id:");
            itemIdText = GUILayout.TextField(itemIdText);
            if (Int32.TryParse(itemIdText, out int itemId))
            {
                // The button appears only for an id that parses and matches a known definition,
                // and it is labelled with that definition's display name.
                if (ItemDefinition.TryGet(itemId, out ItemDefinition itemDef))
                {
                    if (GUILayout.Button(itemDef.displayName))
                    {
                        float durability;
                        // Durability text that cannot be parsed falls back to 1.
                        if (!Single.TryParse(durabilityText, out durability))
                            durability = 1;
                        itemToSpawn = new Item() { count = 1, id = itemId, durability = durability };
                    }
                }
            }
        }
        using (new Horizontal())
        {
            GUILayout.Label("Durability:");
            durabilityText = GUILayout.TextField(durabilityText);
        }

        if (itemToSpawn != null)
        {
            // Spawns into the first open hotbar slot, else wherever the full hotbar can take it.
            ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction()
            {
                sourceItem = itemToSpawn,
                sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,

                destContainerId = me.hotbar.container.id.Value,
                destIndex = me.hotbar.container.FirstOpenSlot() ?? 0,
                destExpectedItem = new Item() { id = ContainerManager.SPECIALDESTID_ANYOPEN },
            });
        }

    }
    /// <summary>
    /// Creating one begins a GUILayout group and Dispose ends it, so a using block keeps Begin and
    /// End matched even if the block returns early.
    /// </summary>
    public class Vertical : IDisposable
    {
        public Vertical() => GUILayout.BeginVertical();         
        public Vertical(string s) => GUILayout.BeginVertical(s);         
        public Vertical(string s, params GUILayoutOption[] options) => GUILayout.BeginVertical(s, options);         
        public void Dispose() => GUILayout.EndVertical();         
    }
    public class Horizontal : IDisposable
    {
        public Horizontal() => GUILayout.BeginHorizontal();         
        public Horizontal(string s) => GUILayout.BeginHorizontal(s);         
        public Horizontal(string s, params GUILayoutOption[] options) => GUILayout.BeginHorizontal(s, options);         
        public void Dispose() => GUILayout.EndHorizontal();         
    }

    /// <summary>
    /// Shows local time next to ServerTimeManager's last request, its offset, and the current
    /// Time.time converted to server time.
    /// </summary>
    void SectionTime()
    {
        GUILayout.Label($"Time.time={Time.time}");
        GUILayout.Label($"Time.frameCount={Time.frameCount}");
        GUILayout.Label($"STM.lastRequest={ServerTimeManager.instance.lastRequest}");
        GUILayout.Label($"STM.offset={ServerTimeManager.instance.offset}");
        GUILayout.Label($"STM.ServerTime={ServerTimeManager.ToServerTime(Time.time)}");
    }

    void SectionOptions()
    {
        using (new Horizontal())
        {
            // Settings are stored as the strings "true" and "false"; a missing key, or any other
            // value, reads as false, and Set runs only when the toggle changes.
            bool origFastSpawn = SettingsManager.Get<string>("debug_fastspawn", "false") == "true";
            bool newFastSpawn = GUILayout.Toggle(origFastSpawn, "Fast Spawn");
            if (origFastSpawn != newFastSpawn)
                SettingsManager.Set("debug_fastspawn", newFastSpawn ? "true" : "false");

            bool origNHH = SettingsManager.Get<string>("debug_neverhidehead", "false") == "true";
            bool newNHH = GUILayout.Toggle(origNHH, "Never Hide Head");
            if (origNHH != newNHH)
                SettingsManager.Set("debug_neverhidehead", newNHH ? "true" : "false");
        }
    }

    /// <summary>
    /// Index of the custom section being shown; it persists across frames and is wrapped by the
    /// arrow buttons.
    /// </summary>
    int customSectionI = 0;
    void RootWindow(int windowId)
    {
        using (new Horizontal())
        {

            using (new Vertical())
            {
                using (new Vertical("box", GUILayout.Width(293)))
                {
                    SectionTP();
                }
                using (new Vertical("box", GUILayout.Width(293)))
                {
                    SectionHP();
                }
                using (new Vertical("box", GUILayout.Width(293)))
                {
                    SectionOptions();
                }
            }
            using (new Vertical())
            {
                using (new Vertical("box", GUILayout.Width(293)))
                {
                    SectionItems();
                }
                using (new Vertical("box", GUILayout.Width(293)))
                {
                    SectionTime();

                }
                using (new Vertical("box", GUILayout.Width(293)))
                {
                    SectionLevelMgr();
                }
            }
        }




        //section for custom/boutique requested DebugMenu sections
        var allSections = CustomDebugSection.allSections;
        if (allSections.Count > 0)
        {
            CustomDebugSection csec = null;
            using (new Horizontal())
            {
                // The bounds check guards against sections removed since the index was set; when
                // the index is out of range no section is drawn until an arrow is pressed.
                if (customSectionI >= 0 && customSectionI < allSections.Count)
                {
                    csec = allSections[customSectionI];
                }
                if (GUILayout.Button("<"))
                    customSectionI = (customSectionI + allSections.Count - 1) % allSections.Count;
                GUILayout.Label($"{customSectionI}: {csec?.sectionName}");
                if (GUILayout.Button(">"))
                    customSectionI = (customSectionI + allSections.Count + 1) % allSections.Count;
            }
            using (new Vertical("box"))
            {
                if (csec != null)
                    csec.OnSection();
            }
        }

        // Called last so the whole window can be dragged, while controls drawn earlier still
        // receive their clicks first.
        GUI.DragWindow();
    }
}
