// The start's scene: what the game's scene and prefabs hold, built as Unity would load them. Each
// scene object is built inactive with its fields set, then activated (managers first); prefabs are
// marked with Engine.MarkPrefab. One sub holds one room whose pieces stand in a row along x, each at
// eye height 1.5 m in front of the place where a player uses it (StandBefore).
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet;
using FishNet.Component.Transforming;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting.Multipass;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.VFX;

/// <summary>
/// Keeps a reference to each built object that outside code needs to reach, such as the camera, the
/// network manager and every piece a player uses. Build fills these fields, and each call to Build
/// returns a new Scene.
/// </summary>
public class Scene
{
    /// <summary>
    /// The player's Head, every Piece, and the microwave and gunner controls all sit at this
    /// height. A body spawned at y = 0.05 has its head at 0.05 + 1.6 = 1.65, inside the 0.6 m box
    /// of a piece centred at 1.6, so looking straight along +z from StandBefore meets the piece.
    /// </summary>
    public const float EyeHeight = 1.6f;
    /// <summary>Where the players stand: 1.5 m in front of the row of pieces at z = 5.</summary>
    public const float StationZ = 3.5f;
    /// <summary>NoRadar (7), the layer of local display copies, and IgnoreRaycast (2) are not pointed at.</summary>
    public const int InteractMask = ~((1 << 2) | (1 << 7));

    public NetworkManager network;
    public Camera camera;
    public GameObject playerPrefab;
    /// <summary>
    /// Places the body 5 cm above the floor's top at y = 0. The same vector is the SpawnMarker's
    /// local position under the Sub.
    /// </summary>
    public Vector3 spawnPoint = new Vector3(0, 0.05f, -6);
    public SubBehaviour sub;

    /// <summary>
    /// The UI fields are assigned while BuildUI runs.
    /// </summary>
    public HotbarUI hotbar;
    public HUDLog hudLog;
    public HealthUI healthUI;
    public LaserBlinder laserBlinder;
    public InteractionDisplay interactionDisplay;
    public MouseDraggedItem mouseDraggedItem;
    public Clickable button;
    public Clickable2 toggleButton;

    /// <summary>
    /// The world fields are assigned by BuildWorld and its Build… helpers.
    /// </summary>
    public CrateBehavior crate;
    public Interactable_Trashcan trashcan;
    public Interactable_InfiniteItemBox itemBox;
    public MicrowaveBehavior microwave;
    public BatteryChargerBehavior charger;
    public GunnerSeat gunnerSeat;
    public HardpointGunBehavior gun;
    public ShootableTarget shootableTarget;
    public Seat droneBaySeat;
    public DroneBayDroneSpawner droneBay;
    public ElectricalCabinetBehavior cabinet;
    public Mineable rock;
    public DebugTPInteractor teleporter;
    public DebugTPTarget teleportSpot;
    public Prototype_Ladder ladder;
    public HitBox spikes;
    public PrototypeMineable mineableRing;
    public PrototypeShipWeaponController shipWeapon;
    public HideOnStart hiddenMarker;

    /// <summary>Where a player stands to use a piece: in front of it, facing +z.</summary>
    public static Vector3 StandBefore(Component piece) => new Vector3(piece.transform.position.x, 0.05f, StationZ);

    /// <summary>
    /// Scene objects go under roots that Root leaves inactive, and prefabs stand outside those
    /// roots. The roots are switched on only after every field is wired. CameraMgr sets its static
    /// instance in OnEnable, so activating the managers first makes such instances exist before the
    /// canvas and world wake.
    /// </summary>
    public static Scene Build()
    {
        Engine.Reset();
        var s = new Scene();
        var mixer = new AudioMixer { name = "Mixer" };
        // Three groups share one mixer, in the order Master, SoundFX, Music. SettingsManager gets
        // them as a list, and the drill gets the mixer itself.
        mixer.groups = new[] { "Master", "SoundFX", "Music" }.Select(n => new AudioMixerGroup { name = n, audioMixer = mixer }).ToArray();
        // This prefab, a NetworkObject with a NetworkTransform, is only handed to Stuff as its
        // proxy prefab.
        var proxyPrefab = Prefab("NetworkTransformProxy");
        Add<NetworkObject>(proxyPrefab);
        Add<NetworkTransform>(proxyPrefab);

        // BuildManagers also assigns the network and camera fields, so StartHost works only after
        // this call.
        var managers = s.BuildManagers(mixer, proxyPrefab);
        var canvas = s.BuildUI();
        // The player prefab belongs to no root. It is cloned later by SpawnPlayer.
        s.playerPrefab = PlayerPrefab(mixer);
        var world = s.BuildWorld();
        managers.SetActive(true);
        canvas.SetActive(true);
        world.SetActive(true);
        return s;
    }

    /// <summary>
    /// network is null until BuildManagers runs, so this needs Build first. Program calls Build,
    /// then StartHost, then SpawnPlayer.
    /// </summary>
    public void StartHost() => network.StartHost();

    /// <summary>Spawns a player body for the local connection, as the game's player spawner does.</summary>
    public PControllerManager SpawnPlayer() => SpawnPlayer(InstanceFinder.ClientManager.Connection);

    /// <summary>
    /// Clones the prefab at spawnPoint with no rotation, so the body faces +z toward the row. The
    /// server manager then spawns the clone with the given owner, and the clone's
    /// PControllerManager is returned.
    /// </summary>
    public PControllerManager SpawnPlayer(FishNet.Connection.NetworkConnection owner)
    {
        var body = UnityEngine.Object.Instantiate(playerPrefab, spawnPoint, Quaternion.identity);
        InstanceFinder.ServerManager.Spawn(body, owner);
        return body.GetComponent<PControllerManager>();
    }

    /// <summary>
    /// Each Networked manager gets its own child with a NetworkObject. The NetworkManager and its
    /// Multipass transport share one object.
    /// </summary>
    GameObject BuildManagers(AudioMixer mixer, GameObject proxyPrefab)
    {
        var root = Root("Managers");
        var net = Child(root, "NetworkManager");
        network = Add<NetworkManager>(net);
        Add<Multipass>(net);
        Add<PersistenceManager>(Child(root, "PersistenceManager"));
        Add<SettingsManager>(Child(root, "SettingsManager"), m => m.audioMixerGroups = mixer.groups.ToList());
        Add<ItemDefinitionLoader>(Child(root, "ItemDefinitionLoader"));
        Networked<ServerTimeManager>(root, "ServerTimeManager");
        Networked<SessionInfo>(root, "SessionInfo");
        Networked<ContainerManager>(root, "ContainerManager");
        Networked<LevelTransitionManager>(root, "LevelTransitionManager");
        // The sprite names HeadSlot and SuitSlot match the spriteName of the equipment
        // restrictions in PlayerPrefab.
        Add<Stuff>(Child(root, "Stuff"), st =>
        {
            st.networkTransformProxyPrefab = proxyPrefab;
            st.sprites = new List<Sprite> { new Sprite { name = "HeadSlot" }, new Sprite { name = "SuitSlot" } };
            st.handInteractLayerMask = InteractMask;
        });
        // The camera is tagged MainCamera, which lets Camera.main return it. CameraMgr moves
        // Camera.main every LateUpdate.
        var cameraMgr = Child(root, "CameraMgr");
        Add<CameraMgr>(cameraMgr);
        var cam = Child(cameraMgr, "Main Camera");
        cam.tag = "MainCamera";
        camera = Add<Camera>(cam);
        // BulletBehavior calls SmokeParticleManager.Create where a bullet hits. This manager holds
        // the smoke prefab used there.
        var smoke = Prefab("Smoke");
        Add<MeshRenderer>(smoke);
        Add<SmokeParticle>(smoke);
        Add<SmokeParticleManager>(Child(root, "SmokeParticleManager"), m => m.smokePrefab = smoke);
        Add<DiegeticEscapeMenu>(Child(root, "DiegeticEscapeMenu"));
        Add<DebugMenu>(Child(root, "DebugMenu"));
        // The two debug sections differ only in sectionName.
        Add<CustomDebugSection>(Child(root, "SubDebugSection"), c => c.sectionName = "Sub");
        Add<CustomDebugSection>(Child(root, "NetworkDebugSection"), c => c.sectionName = "Network");
        return root;
    }

    /// <summary>
    /// The canvas is screen-sized and centred on the screen. UI sets world positions, so every
    /// number in this method is a screen point in pixels, laid out for a 1920×1080 screen. For
    /// example, (960, 540) is the middle of that screen.
    /// </summary>
    GameObject BuildUI()
    {
        var canvas = Root("Canvas");
        var rt = canvas.AddComponent<RectTransform>();
        rt.sizeDelta = new Vector2(Screen.width, Screen.height);
        rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Add<Canvas>(canvas);

        // On a 1080-pixel screen the log is centred 80 px below the top edge: 1000 plus half its
        // 150 height reaches 1075.
        var log = UI(canvas, "HUDLog", new Vector2(960, 1000), new Vector2(1200, 150));
        hudLog = Add<HUDLog>(log, h =>
        {
            h.bg = Add<RawImage>(log);
            h.text = Text(log, "Text");
        });

        // The hotbar and its Content each cover the whole 1920×1080 screen. The drop zone is a
        // 600×300 area centred at (960, 700) with 20% white fill and its own border image.
        var bar = UI(canvas, "Hotbar", new Vector2(960, 540), new Vector2(1920, 1080));
        var content = UI(bar, "Content", new Vector2(960, 540), new Vector2(1920, 1080));
        var dropZone = UI(bar, "DropZone", new Vector2(960, 700), new Vector2(600, 300));
        hotbar = Add<HotbarUI>(bar, h =>
        {
            h.content = content.transform;
            h.slotPrefab = SlotPrefab();
            h.defaultItemSprite = new Sprite { name = "Item" };
            h.selectionNameText = Text(UI(bar, "SelectionName", new Vector2(960, 200), new Vector2(400, 40)), "Text");
            h.dropZone = Add<Image>(dropZone, i => i.color = new Color(1, 1, 1, 0.2f));
            h.dropZoneBorder = Add<Image>(UI(dropZone, "Border", new Vector2(960, 700), new Vector2(600, 300)));
        });

        var dragged = UI(canvas, "MouseDraggedItem", Vector2.zero, new Vector2(64, 64));
        // The dragged item starts at the screen corner (0, 0) with a 64×64 image and a count text.
        mouseDraggedItem = Add<MouseDraggedItem>(dragged, m =>
        {
            m.img = Add<Image>(dragged);
            m.countText = Text(dragged, "Count");
        });
        var health = UI(canvas, "HealthUI", new Vector2(100, 100), new Vector2(100, 20));
        healthUI = Add<HealthUI>(health, h => h.img = Add<RawImage>(health));
        // The blinder's RawImage covers the full screen, like the hotbar.
        var blinder = UI(canvas, "LaserBlinder", new Vector2(960, 540), new Vector2(1920, 1080));
        Add<RawImage>(blinder);
        laserBlinder = Add<LaserBlinder>(blinder);
        var prompt = UI(canvas, "InteractionDisplay", new Vector2(960, 480), new Vector2(400, 40));
        interactionDisplay = Add<InteractionDisplay>(prompt, d => d.text = Text(prompt, "Text"));

        // The Shadow, Outer, Mid and Inner images share the button's 300×80 rect, and the label
        // lives under Content. The colours go gray by default, white when hovered and yellow when
        // clicked.
        var play = UI(canvas, "PlayButton", new Vector2(300, 900), new Vector2(300, 80));
        var playContent = UI(play, "Content", new Vector2(300, 900), new Vector2(300, 80));
        button = Add<Clickable>(play, c =>
        {
            c.bgShadow = Add<Image>(UI(play, "Shadow", new Vector2(300, 900), new Vector2(300, 80)));
            c.bgOuter = Add<Image>(UI(play, "Outer", new Vector2(300, 900), new Vector2(300, 80)));
            c.bgMid = Add<Image>(UI(play, "Mid", new Vector2(300, 900), new Vector2(300, 80)));
            c.bgInner = Add<Image>(UI(play, "Inner", new Vector2(300, 900), new Vector2(300, 80)));
            c.content = playContent;
            c.text = Text(playContent, "Play");
            c.primaryColorDefault = Color.gray;
            c.primaryColorHovered = Color.white;
            c.primaryColorClicked = Color.yellow;
        });
        // The toggle sits 120 px below the play button. It has a gray base, an Edge image over it,
        // and green as its clicked colour.
        var toggle = UI(canvas, "ToggleButton", new Vector2(300, 780), new Vector2(300, 80));
        Add<Image>(toggle, i => i.color = Color.gray);
        Add<Image>(UI(toggle, "Edge", new Vector2(300, 780), new Vector2(300, 80)));
        toggleButton = Add<Clickable2>(toggle, c => c.colorClicked = Color.green);
        return canvas;
    }

    /// <summary>
    /// The slot prefab sits at the origin, so the world points given to UI here act as offsets from
    /// the slot's centre. For example, the durability bar is 48×6 and sits 24 px below the centre.
    /// The restriction image starts disabled.
    /// </summary>
    static GameObject SlotPrefab()
    {
        var slot = Prefab("Slot");
        slot.AddComponent<RectTransform>().sizeDelta = new Vector2(64, 64);
        var content = UI(slot, "Content", Vector2.zero, new Vector2(64, 64));
        var durabilityBG = UI(content, "DurabilityBG", new Vector2(0, -24), new Vector2(48, 6));
        Add<InvSlotUI>(slot, s =>
        {
            s.content = (RectTransform)content.transform;
            s.bg = Add<Image>(content);
            s.itemSprite = Add<Image>(UI(content, "Item", Vector2.zero, new Vector2(56, 56)));
            s.restrictionSprite = Add<Image>(UI(content, "Restriction", Vector2.zero, new Vector2(56, 56)), i => i.enabled = false);
            s.handOverlay = Add<Image>(UI(content, "HandOverlay", Vector2.zero, new Vector2(64, 64)));
            s.durabilityBG = Add<RawImage>(durabilityBG);
            s.durability = Add<RawImage>(UI(durabilityBG, "Durability", new Vector2(0, -24), new Vector2(48, 6)));
            s.outlines = new List<Image> { Add<Image>(UI(content, "Outline", Vector2.zero, new Vector2(64, 64)), i => i.color = new Color(1, 1, 1, 0.3f)) };
            s.hotkeyTxt = Text(content, "Hotkey");
            s.countText = Text(content, "Count");
        });
        return slot;
    }

    static GameObject PlayerPrefab(AudioMixer mixer)
    {
        // The controller's centre 0.9 and height 1.8 put its bottom at 0.9 − 0.9 = 0, the proxy's
        // origin, and its top at 1.8. The radius is 0.3.
        var physics = Prefab("PlayerPhysics");
        Add<CharacterController>(physics, c => { c.center = new Vector3(0, 0.9f, 0); c.height = 1.8f; c.radius = 0.3f; });

        var p = Prefab("Player");
        var head = Child(p, "Head", new Vector3(0, EyeHeight, 0));
        var headPoint = Add<CameraPoint>(head);
        // The head trigger is a sphere of radius 0.2 around the eye point at EyeHeight.
        var headTrigger = Add<SphereCollider>(head, c => { c.isTrigger = true; c.radius = 0.2f; });
        // Across the front face of the body's trigger box, where a ping's dot stops.
        var eyeArea = Child(p, "EyeArea", new Vector3(0, EyeHeight, 0.3f));
        eyeArea.transform.localScale = new Vector3(0.15f, 0.08f, 0.1f);
        // The knees are at 0.5 m and go to water physics together with the head.
        var knees = Child(p, "Knees", new Vector3(0, 0.5f, 0));
        var model = Child(p, "Model");
        var animator = Add<Animator>(model);
        var headBone = Child(model, "HeadBone", new Vector3(0, EyeHeight, 0));
        var headRenderer = Add<MeshRenderer>(headBone);
        var mouth = Child(headBone, "Mouth", new Vector3(0, -0.1f, 0.1f));
        Add<SkinnedMeshRenderer>(mouth, r => r.sharedMesh = new Mesh { name = "Mouth" });
        // The shoulder, elbow and hand come in that order. HandSync receives them as
        // rightArmTransforms.
        var arm = new[] { Child(p, "Shoulder", new Vector3(0.25f, 1.4f, 0)), Child(p, "Elbow", new Vector3(0.3f, 1.2f, 0.2f)), Child(p, "Hand", new Vector3(0.3f, 1.2f, 0.45f)) };
        var pointer = Child(p, "LaserPointer");
        Add<MeshRenderer>(Child(pointer, "Glare"));
        var dot = Child(p, "LaserDot");
        Add<MeshRenderer>(dot);
        // The laser dot carries a TwoLayerParticleSystem with a Glow layer and a Sparks layer.
        Add<TwoLayerParticleSystem>(dot, t => { t.layer1 = Add<ParticleSystem>(Child(dot, "Glow")); t.layer2 = Add<ParticleSystem>(Child(dot, "Sparks")); });
        // The name plate is at 2.1 m, above the 1.8 m top of the body's trigger box.
        var plate = Child(p, "NamePlate", new Vector3(0, 2.1f, 0));
        // Index 0 is Hands with 1 slot, 1 is Hotbar with 5 slots, and 2 is Equipment with 2 slots.
        // P_PlayerInvController takes them by these indices.
        var inv = new[] { "Hands", "Hotbar", "Equipment" }.Select(n => Add<ContainerSpawner>(Child(p, n))).ToArray();
        inv[0].data = new ContainerData { slotCount = 1 };
        inv[1].data = new ContainerData { slotCount = 5 };
        // Slot 0 takes only head-tagged items and slot 1 only suit-tagged ones. Each slot shows
        // the Stuff sprite of the same name.
        inv[2].data = new ContainerData
        {
            slotCount = 2,
            slotRestrictions = new[]
            {
                new ItemSlotRestriction { index = 0, spriteName = "HeadSlot", allowedTags = new[] { ItemDefinition.TAG_EQUIP_HEAD } },
                new ItemSlotRestriction { index = 1, spriteName = "SuitSlot", allowedTags = new[] { ItemDefinition.TAG_EQUIP_SUIT } },
            }
        };

        // The manager comes first, then every controller, each with its own priority.
        Add<NetworkObject>(p);
        // The manager gets the animator, the physics proxy prefab and the head's transform, camera
        // point and trigger.
        Add<PControllerManager>(p, m =>
        {
            m.animator = animator;
            m.physicsProxyPrefab = physics;
            m.headTransform = head.transform;
            m.headCameraPoint = headPoint;
            m.headTriggerCollider = headTrigger;
        });
        // The priorities are all distinct and fall from 100 to 2 in the order the controllers are
        // added. PC_Human_Animation, added after them, gets none.
        Add<PController_SpawnAnim>(p, c => c.priority = 100);
        Add<PController_PneumaticDrill>(p, c =>
        {
            c.priority = 60;
            c.reticle = new Texture2D { name = "Reticle" };
            c.releaseSound = new AudioClip { name = "DrillRelease" };
            c.whirringSound = new AudioClip { name = "DrillWhirr" };
            c.mixer = mixer;
            // The drill hits the same layers the hand interacts with.
            c.collisionMask = InteractMask;
        });
        Add<PController_Ping>(p, c => { c.priority = 55; c.laserPointer = pointer; c.laserDot = dot; c.eyeArea = eyeArea.transform; });
        Add<PController_WaterPhysics>(p, c => { c.priority = 50; c.headCameraTransform = head.transform; c.kneesTransform = knees.transform; });
        Add<PController_GroundedPhysics>(p, c => { c.priority = 40; c.debugShowGroundDetectionSphere = false; });
        Add<PController_Interactor>(p, c => c.priority = 35);
        Add<PController_Alt>(p, c => c.priority = 30);
        Add<PController_HandSync>(p, c => { c.priority = 25; c.rightArmTransforms = arm.Select(a => a.transform).ToArray(); });
        Add<PController_HeldItemRenderer>(p, c => c.priority = 20);
        Add<PController_Look>(p, c => c.priority = 15);
        // headTransform is the model's HeadBone. cameraHeadTransform is the Head that carries the
        // camera point. Both are at EyeHeight.
        Add<PController_PlayerHeadTiltSync>(p, c => { c.priority = 12; c.headTransform = headBone.transform; c.cameraHeadTransform = head.transform; });
        Add<PController_PosSync>(p, c => c.priority = 10);
        Add<PController_MouthAnimator>(p, c => { c.priority = 8; c.headTransform = headBone.transform; c.mouthTransforms = new List<Transform> { mouth.transform }; });
        // Only the HeadBone's renderer is listed, so the mouth's SkinnedMeshRenderer is not among
        // the headRenderers.
        Add<PController_HideMyHead>(p, c => { c.priority = 7; c.headRenderers = new Renderer[] { headRenderer }; });
        Add<PController_Oxygen>(p, c => c.priority = 6);
        Add<PController_HealthMgr>(p, c => c.priority = 3);
        Add<P_PlayerInvController>(p, c => { c.priority = 2; c.hands = inv[0]; c.hotbar = inv[1]; c.equipment = inv[2]; });
        Add<PC_Human_Animation>(p);
        Add<Health>(p);
        // This trigger box is 0.6×1.8×0.6, centred at 0.9. It spans y 0 to 1.8 and x and z ±0.3,
        // so its front face is at z = 0.3, where EyeArea sits.
        Box(p, new Vector3(0.6f, 1.8f, 0.6f), true, new Vector3(0, 0.9f, 0));
        Add<NamePlate>(plate, n => n.nameText = Text(plate, "Name"));
        return p;
    }

    /// <summary>
    /// The drone prefab is rebuilt on each BuildDroneBay call. Its controller is 0.25 in radius and
    /// 0.5 tall, with the default centre. Its manager has no head trigger collider. It has only
    /// four prioritised controllers, plus an animator that turns the Propeller.
    /// </summary>
    static GameObject DronePrefab()
    {
        var physics = Prefab("DronePhysics");
        Add<CharacterController>(physics, c => { c.radius = 0.25f; c.height = 0.5f; });

        var d = Prefab("Drone");
        var model = Child(d, "Model");
        var animator = Add<Animator>(model);
        var propeller = Child(model, "Propeller", new Vector3(0, 0.2f, 0));
        var cam = Child(d, "Camera", new Vector3(0, 0.3f, 0));
        var camPoint = Add<CameraPoint>(cam);
        Add<NetworkObject>(d);
        Add<PControllerManager>(d, m =>
        {
            m.animator = animator;
            m.physicsProxyPrefab = physics;
            m.headTransform = cam.transform;
            m.headCameraPoint = camPoint;
        });
        Add<PController_SpawnAnim>(d, c => c.priority = 100);
        // The drone moves at 2, or 4 when running.
        Add<PC_Drone_Movement>(d, c => { c.priority = 20; c.moveSpeed = 2; c.runSpeed = 4; });
        Add<PController_Look>(d, c => c.priority = 15);
        Add<PController_PosSync>(d, c => c.priority = 10);
        Add<PC_Drone_Animation>(d, a => a.propeller = propeller.transform);
        return d;
    }

    /// <summary>
    /// The Sub and all its pieces are children of World. The row of pieces runs along x from −10 to
    /// 8, inside the room's ±12.
    /// </summary>
    GameObject BuildWorld()
    {
        var world = Root("World");
        var subGo = Child(world, "Sub");
        Add<NetworkObject>(subGo);
        sub = Add<SubBehaviour>(subGo);

        // The room: its inside trigger holds air; the floor's top is at y = 0.
        var room = Child(subGo, "Room");
        Add<RenderedSubTile>(room, t => t.id = 1);
        // The inside trigger is 24×4×24 centred at y = 2, so it spans y 0 to 4. The floor box
        // spans y −1 to 0.
        Box(Child(room, "Inside"), new Vector3(24, 4, 24), true, new Vector3(0, 2, 0));
        Box(Child(room, "Floor"), new Vector3(24, 1, 24), false, new Vector3(0, -0.5f, 0));
        // The SpawnMarker gets a MeshRenderer and HideOnStart.
        var marker = Child(subGo, "SpawnMarker", spawnPoint);
        Add<MeshRenderer>(marker);
        hiddenMarker = Add<HideOnStart>(marker);

        // Row order along x is Teleporter −10, Crate −8, Trashcan −6, ScrapBox −4, Microwave −2,
        // Charger 0, Gunner 2, DroneBaySeat 4, Cabinet 6, Rock 8. For example, StandBefore(crate)
        // is (−8, 0.05, 3.5).
        var crateGo = Piece(subGo, "Crate", -8);
        var crateSpawner = Add<ContainerSpawner>(crateGo, c => c.data = new ContainerData { slotCount = 1 });
        crate = Add<CrateBehavior>(crateGo, c =>
        {
            c.containerSpawner = crateSpawner;
            c.textCount = Text(crateGo, "Count");
            c.textName = Text(crateGo, "Name");
            c.itemImg = Add<Image>(Child(crateGo, "Icon"));
        });
        // The trashcan and scrap box are built without a NetworkObject.
        trashcan = Add<Interactable_Trashcan>(Piece(subGo, "Trashcan", -6, networked: false));
        var boxGo = Piece(subGo, "ScrapBox", -4, networked: false);
        itemBox = Add<Interactable_InfiniteItemBox>(boxGo, b =>
        {
            // The box gives item id 1. Its two spots are 0.2 m either side of its centre and 0.2 m
            // up.
            b.itemId = 1;
            b.spots = new List<Transform> { Child(boxGo, "Spot1", new Vector3(-0.2f, 0.2f, 0)).transform, Child(boxGo, "Spot2", new Vector3(0.2f, 0.2f, 0)).transform };
        });
        BuildMicrowave(subGo);
        var chargerGo = Piece(subGo, "BatteryCharger", 0);
        // The charger's single slot accepts only type id 2.
        Add<ContainerSpawner>(chargerGo, c => c.data = OnlyItem(2));
        Add<Diegetic_InteractableSlot>(chargerGo);
        charger = Add<BatteryChargerBehavior>(chargerGo);
        BuildGunner(subGo, world);
        BuildDroneBay(subGo);
        BuildCabinet(subGo);
        // The rock has no NetworkObject and a smaller 0.4 m box.
        rock = Add<Mineable>(Piece(subGo, "Rock", 8, networked: false, size: 0.4f));
        // The teleport spot lies behind the standing line at z = −5. The teleporter sends players
        // to its transform.
        teleportSpot = Add<DebugTPTarget>(Child(subGo, "TeleportSpot", new Vector3(5, 0.05f, -5)));
        teleporter = Add<DebugTPInteractor>(Piece(subGo, "Teleporter", -10), t => { t.actionText = "Teleport"; t.dest = teleportSpot.transform; });

        var ladderGo = Child(subGo, "Ladder", new Vector3(10, 2, -5));
        // The ladder's 1×4×1 trigger is centred on its origin at y = 2, so it spans the room's
        // full height, 0 to 4.
        Box(ladderGo, new Vector3(1, 4, 1), true);
        ladder = Add<Prototype_Ladder>(ladderGo);
        var spikesGo = Child(subGo, "Spikes", new Vector3(-8, 0.5f, -8));
        // The spikes' 1 m trigger is centred 0.5 m up, so it rests on the floor.
        Box(spikesGo, Vector3.one, true);
        spikes = Add<HitBox>(spikesGo);

        // The ring has radius 1.5 around its own transform and spawns copies of the RingTarget
        // prefab.
        var ringGo = Child(subGo, "MineableRing", new Vector3(-6, 2, 10));
        Add<NetworkObject>(ringGo);
        var targetPrefab = Prefab("RingTarget");
        Add<MeshRenderer>(targetPrefab);
        mineableRing = Add<PrototypeMineable>(ringGo, r => { r.circleTransform = ringGo.transform; r.radius = 1.5f; r.targetPrefab = targetPrefab; });

        // The ship weapon has a single child, Gun1.
        var weapon = Child(subGo, "ShipWeapon", new Vector3(-4, 4.5f, 11));
        Child(weapon, "Gun1");
        shipWeapon = Add<PrototypeShipWeaponController>(weapon);
        return world;
    }

    void BuildMicrowave(GameObject subGo)
    {
        // The microwave's root stands at floor level, so its controls carry EyeHeight themselves.
        // The card slot, grinder, start and door sit at local x −0.6, −0.2, 0.2 and 0.6, which is
        // world x −2.6 to −1.4 along the row.
        var m = Child(subGo, "Microwave", new Vector3(-2, 0, 5));
        Add<NetworkObject>(m);
        var slot = Child(m, "CardSlot", new Vector3(-0.6f, EyeHeight, 0));
        Box(slot, Vector3.one * 0.3f, true);
        // The same spawner serves as the microwave's blueprintSlot and the ingredients' bpSlot. It
        // takes only type id 32 and locks while something is in it.
        var slotSpawner = Add<ContainerSpawner>(slot, c => c.data = OnlyItem(32));
        Add<Diegetic_InteractableSlot>(slot, d => d.lockWhenOccupied = true);
        var grinder = Child(m, "Grinder", new Vector3(-0.2f, EyeHeight, 0));
        Box(grinder, Vector3.one * 0.3f, true);
        Add<MicrowaveDepositInteractor>(grinder);
        var ingredients = Child(m, "Ingredients", new Vector3(0, 1, 0.3f));
        // The ingredients container has 4 slots and two gears, Gear1 and Gear2, as grinders.
        Add<ContainerSpawner>(ingredients, c => c.data = new ContainerData { slotCount = 4 });
        Add<MicrowaveIngredientsBehavior>(ingredients, i =>
        {
            i.grinders = new List<Transform> { Child(ingredients, "Gear1").transform, Child(ingredients, "Gear2").transform };
            // The excess drop and the print output sit 0.8 m toward the players, at z 4.2 in world
            // terms, 0.5 m up. The drop is at x −0.2 and the output at x 0.2.
            i.dropLocation = Child(m, "ExcessDrop", new Vector3(-0.2f, 0.5f, -0.8f)).transform;
            i.bpSlot = slotSpawner;
            i.ingredientsDisplay = Text(ingredients, "Display");
        });
        var start = Child(m, "StartButton", new Vector3(0.2f, EyeHeight, 0));
        Box(start, Vector3.one * 0.3f, true);
        Add<MeshRenderer>(start);
        var door = Child(m, "DoorButton", new Vector3(0.6f, EyeHeight, 0));
        Box(door, Vector3.one * 0.3f, true);
        // The start button and the door button are both MicrowaveButton. The start button also has
        // a MeshRenderer for the materials, red when blocked and green when ready.
        microwave = Add<MicrowaveBehavior>(m, b =>
        {
            b.blueprintSlot = slotSpawner;
            b.printOutputSpot = Child(m, "Output", new Vector3(0.2f, 0.5f, -0.8f)).transform;
            b.matPrintBlocked = new Material { name = "PrintBlocked", color = Color.red };
            b.matPrintReady = new Material { name = "PrintReady", color = Color.green };
            b.microwaveButton = Add<MicrowaveButton>(start);
            b.resetButton = Add<MicrowaveButton>(door);
            b.sourceShredder = Add<AudioSource>(Child(m, "Shredder"));
            b.sourceMicrowave = Add<AudioSource>(Child(m, "Hum"));
            b.door = Child(m, "Door", new Vector3(0, 1, -0.3f)).transform;
            b.microwaveLight = Add<Light>(Child(m, "Light", new Vector3(0, 1, 0)));
        });
    }

    /// <summary>
    /// The seat tile at z 5 and the gun tile 4.5 m up at z 11 share hardpoint channel 1.
    /// </summary>
    void BuildGunner(GameObject subGo, GameObject world)
    {
        // A seat tile and a hardpoint gun tile on the same channel.
        var seatTile = Child(subGo, "GunnerTile", new Vector3(2, 0, 5));
        Add<RenderedSubTile>(seatTile, t => t.id = 40);
        Add<HardpointChannelData>(seatTile, h => h.Channel = 1);
        var seatGo = Child(seatTile, "GunnerSeat", new Vector3(0, EyeHeight, 0));
        Add<NetworkObject>(seatGo);
        Box(seatGo, Vector3.one * 0.3f, true);
        var ammoGo = Child(seatTile, "AmmoSlot", new Vector3(0.5f, EyeHeight, 0));
        Add<NetworkObject>(ammoGo);
        Box(ammoGo, Vector3.one * 0.3f, true);
        // The ammo slot takes only type id 7. The seat reads from that container.
        var ammo = Add<ContainerSpawner>(ammoGo, c => c.data = OnlyItem(7));
        Add<Diegetic_InteractableSlot>(ammoGo);
        gunnerSeat = Add<GunnerSeat>(seatGo, g =>
        {
            g.content = Child(seatGo, "Handles").transform;
            g.triggerAudio = Add<AudioSource>(seatGo);
            g.ammoContainer = ammo;
        });

        var gunTile = Child(subGo, "GunTile", new Vector3(2, 4.5f, 11));
        Add<NetworkObject>(gunTile);
        Add<RenderedSubTile>(gunTile, t => t.id = 35);
        Add<HardpointChannelData>(gunTile, h => h.Channel = 1);
        Add<AudioSource>(gunTile);
        var barrel = Child(gunTile, "Barrel");
        // The gun camera sits 0.5 m along the barrel and hides the hotbar while active.
        var gunCam = Child(barrel, "GunCamera", new Vector3(0, 0, 0.5f));
        var bullet = Prefab("Bullet");
        Add<BulletBehavior>(bullet);
        gun = Add<HardpointGunBehavior>(gunTile, g =>
        {
            g.bulletPrefab = bullet;
            // Bullets fly at 60 along the barrel's forward. BulletBehavior ignores triggers, so
            // the target's collider is built solid.
            g.bulletSpeed = 60;
            g.camControlPoint = Add<CameraPoint>(gunCam, c => c.hideHotbar = true);
            g.pointLight = Add<Light>(Child(gunTile, "MuzzleLight"));
            g.muzzleFlash = Add<VisualEffect>(gunTile);
        });

        // A target in the gun's line of fire, off its centre so a hit spins it.
        var target = Child(world, "ShootableTarget", new Vector3(2.3f, 4.5f, 24));
        Add<NetworkObject>(target);
        Box(target, new Vector3(1.5f, 1.5f, 0.3f), false);
        Add<Shootable>(target);
        shootableTarget = Add<ShootableTarget>(target);
    }

    void BuildDroneBay(GameObject subGo)
    {
        // The bay's camera point hides the hotbar. The domes are ±0.3 m to either side.
        var bay = Child(subGo, "DroneBay", new Vector3(4, 1, 8.5f));
        Add<NetworkObject>(bay);
        var bayPoint = Add<CameraPoint>(bay, c => c.hideHotbar = true);
        droneBay = Add<DroneBayDroneSpawner>(bay, d =>
        {
            d.dronePrefab = DronePrefab();
            d.dome1 = Child(bay, "Dome1", new Vector3(-0.3f, 0.3f, 0)).transform;
            d.dome2 = Child(bay, "Dome2", new Vector3(0.3f, 0.3f, 0)).transform;
        });
        var seatGo = Piece(subGo, "DroneBaySeat", 4);
        // When the local player sits in this seat, CameraMgr puts the camera at the bay's point.
        droneBaySeat = Add<Seat>(seatGo, s => s.cameraPoint = bayPoint);
    }

    void BuildCabinet(GameObject subGo)
    {
        // The cabinet root stands at y 1.2. Sockets at local y 0 end up at 1.2 m.
        var c = Child(subGo, "ElectricalCabinet", new Vector3(6, 1.2f, 5.3f));
        Add<NetworkObject>(c);
        // "ABC"[i] picks the letter for index 0, 1 or 2, giving SocketA to SocketC. Plugs and
        // cords are named the same way.
        var sockets = new[] { -0.3f, 0, 0.3f }.Select((x, i) => Add<SocketBehavior>(Child(c, "Socket" + "ABC"[i], new Vector3(x, 0, 0)))).ToArray();
        var plugs = new[] { -0.3f, 0, 0.3f }.Select((x, i) =>
        {
            // EyeHeight − 1.2 is 0.4 local, which gives world y 1.6. Together with z 5.3 − 0.3 =
            // 5, each plug lands on the row's line at eye height.
            var plug = Child(c, "Plug" + "ABC"[i], new Vector3(x, EyeHeight - 1.2f, -0.3f));
            Box(plug, Vector3.one * 0.15f, true);
            Add<DragInteractable>(plug);
            return Add<PlugBehavior>(plug, p => p.cord = Child(c, "Cord" + "ABC"[i]).transform);
        }).ToArray();
        cabinet = Add<ElectricalCabinetBehavior>(c, e =>
        {
            (e.plugA, e.plugB, e.plugC) = (plugs[0], plugs[1], plugs[2]);
            (e.socketA, e.socketB, e.socketC) = (sockets[0], sockets[1], sockets[2]);
        });
    }

    /// <summary>A piece of the row: a collider at eye height, at z = 5.</summary>
    static GameObject Piece(GameObject parent, string name, float x, bool networked = true, float size = 0.6f)
    {
        // The piece stands at z 5. StandBefore puts the player 1.5 m in front of it, on the same
        // x.
        var go = Child(parent, name, new Vector3(x, EyeHeight, 5));
        // The NetworkObject is added before the collider and any later behaviour on the object.
        if (networked) Add<NetworkObject>(go);
        Box(go, Vector3.one * size, true);
        return go;
    }

    /// <summary>
    /// One slot whose restriction sets no index, so its index stays 0, the only slot. It allows
    /// just the given type id.
    /// </summary>
    static ContainerData OnlyItem(int id) => new ContainerData
    {
        slotCount = 1,
        slotRestrictions = new[] { new ItemSlotRestriction { allowedTypeIds = new[] { id } } }
    };

    static GameObject Root(string name)
    {
        var go = new GameObject(name);
        // Children added under this root stay inactive in the hierarchy until Build calls
        // SetActive(true).
        go.SetActive(false);
        return go;
    }

    static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        Engine.MarkPrefab(go);
        return go;
    }

    /// <summary>
    /// SetParent with false keeps the local pose. With the default argument, the new object sits at
    /// its parent's origin.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    static T Networked<T>(GameObject parent, string name) where T : NetworkBehaviour
    {
        // Each networked manager gets its own child, with the NetworkObject added before the
        // behaviour.
        var go = Child(parent, name);
        Add<NetworkObject>(go);
        return Add<T>(go);
    }

    static T Add<T>(GameObject go, Action<T> init = null) where T : Component
    {
        var c = go.AddComponent<T>();
        // init runs straight after AddComponent, so a scene object's fields are set before Build
        // activates its root.
        init?.Invoke(c);
        return c;
    }

    /// <summary>
    /// The centre defaults to the object's origin.
    /// </summary>
    static BoxCollider Box(GameObject go, Vector3 size, bool trigger, Vector3 center = default) =>
        Add<BoxCollider>(go, b => { b.size = size; b.isTrigger = trigger; b.center = center; });

    /// <summary>A UI object whose pivot is at that screen point.</summary>
    static GameObject UI(GameObject parent, string name, Vector2 position, Vector2 size)
    {
        var go = Child(parent, name);
        var rt = go.AddComponent<RectTransform>();
        rt.sizeDelta = size;
        // The position is assigned as a world position after the size. Under the canvas that is a
        // screen pixel; under a prefab at the origin it is an offset.
        rt.position = position;
        return go;
    }

    /// <summary>
    /// The 200×40 text is centred on its parent's position.
    /// </summary>
    static TMP_Text Text(GameObject parent, string name) => Add<TextMeshProUGUI>(UI(parent, name, parent.transform.position, new Vector2(200, 40)));
}
