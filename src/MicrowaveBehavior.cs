/*
 * Runs a blueprint-driven print station in sync over the network. Update reads the synced printing
 * flag and start time through PrintT. From these it drives button prompts, blueprint slot locking,
 * sounds, the light, the door and the blueprint slot's push-in motion. The start button only works
 * when the blueprint slot holds item id 32 and the ingredients behavior reports its requirements
 * met. The server then sets isPrinting and the start time and arms pendingSpawn. Late in the
 * animation the controller uses that flag to consume the blueprint once, spawn the output item and
 * clear the ingredients. When progress reaches 1, the close button appears and resets the flag.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.Events;


public class MicrowaveBehavior : NetworkBehaviour
{
    public ContainerSpawner blueprintSlot;
    public Diegetic_InteractableSlot blueprintInteractableSlot;
    public Transform printOutputSpot;
    public Material matPrintBlocked;
    public Material matPrintReady;
    public MicrowaveButton microwaveButton;
    public AudioSource sourceShredder;
    public AudioSource sourceMicrowave;
    public Transform door;
    public Light microwaveLight;

    public MicrowaveButton resetButton;

    MicrowaveIngredientsBehavior ingredientsBehavior;
    /// <summary>
    /// Set by StartPrinting and cleared by TryCreateItem, so the per-frame TryCreateItem call
    /// yields just one item per print.
    /// </summary>
    bool pendingSpawn;
    BoxCollider resetButtonCollider;
    public readonly SyncVar<bool> isPrinting = new();
    public readonly SyncVar<float> serverTimePrintStateChanged = new();
    Renderer buttonRenderer;
    bool readyToPrint;
    AnimMgr animMgr;
    bool waitingForClose;
    /// <summary>
    /// The blueprint slot's resting local position. Update offsets from it each frame and OnDisable
    /// puts it back.
    /// </summary>
    Vector3 initialBPLP;

    void OnEnable()
    {
        microwaveButton.onClick = StartButtonClicked;
        resetButton.onClick = CloseButtonClicked;
        buttonRenderer = microwaveButton.GetComponent<Renderer>();
        
        animMgr = new AnimMgr();
        ingredientsBehavior = GetComponentInChildren<MicrowaveIngredientsBehavior>();
        initialBPLP = blueprintSlot.transform.localPosition;
        blueprintInteractableSlot = blueprintSlot.GetComponent<Diegetic_InteractableSlot>();
        resetButtonCollider = resetButton.GetComponent<BoxCollider>();
    }

    void OnDisable()
    {
        blueprintSlot.transform.localPosition = initialBPLP;
    }

    void Update()
    {
        readyToPrint = !isPrinting.Value && blueprintSlot.container?[0]?.id == 32 && ingredientsBehavior.requirementsMet;

        float printT = PrintT;

        // Locks the blueprint in its slot from the moment printing starts until the print is
        // reset.
        blueprintInteractableSlot.lockWhenOccupied = printT > 0f;
        // Exactly 1 only once the clamped progress has finished, so the close button is shown and
        // clickable only then.
        waitingForClose = printT == 1f;
        microwaveButton.message = readyToPrint ? "Start Cookin" : "";
        resetButton.message = waitingForClose ? "Close Door" : "";
        resetButtonCollider.enabled = waitingForClose;
        // The start button looks ready only when it has a prompt, which happens only when
        // readyToPrint is true.
        buttonRenderer.sharedMaterial = (microwaveButton.message == "") ? matPrintBlocked : matPrintReady;

        const int FRAMES = 273;
        this.animMgr.FrameBegin(printT, FRAMES);
        float pushInBPT = 0f;
        float doorT = 0f;
        float digested = 0f;

        animMgr.IsInFrame(1);
        if(animMgr.IsInFrame(12 * 6, out bool sndShredStart, out bool sndShredEnd)) {
            if(sndShredStart) sourceShredder.Play();
            if(sndShredEnd) sourceShredder.Stop();
            pushInBPT = Mathf.Clamp01(animMgr.subT * 1.4f);
        }

        if(animMgr.IsInFrame(200, out bool sndMicroStart, out bool sndMicroStop)) {
            if(sndMicroStart) sourceMicrowave.Play();
            if(sndMicroStop) sourceMicrowave.Stop();
            // The door stays shut until subT passes 0.75, then opens fully by about 0.783 ((0.7833
            // - 0.75) * 30 = 1) and swings to 120 degrees.
            doorT = Mathf.Clamp01((animMgr.subT - 0.75f) * 30f);
            // The glow ramps to full by subT 0.05 with a ±0.1 flicker. Past 0.7 it is overridden
            // to fade out, reaching 0 at 0.75 ((0.75 - 0.7) * 20 = 1), just as the door starts
            // opening and the item is created.
            digested = Mathf.Clamp01(Mathf.Clamp01(animMgr.subT * 20f) + Mathf.Sin(Time.time * 30f) * 0.1f);
            if(animMgr.subT > 0.7f) digested = Mathf.Clamp01(1f-(animMgr.subT - 0.7f) * 20f);
            if(animMgr.subT > 0.75f) TryCreateItem();
            pushInBPT = 1f;
        }

        microwaveLight.intensity = digested * 3f;
        microwaveLight.enabled = digested > 0f;

        // The slot sinks by 0.6 × pushInBPT and jitters only while partly pushed. At 0 or 1 it
        // holds still.
        blueprintSlot.transform.localPosition =
            initialBPLP +
            Vector3.down * pushInBPT * 0.6f +
            ((pushInBPT > 0f && pushInBPT < 1f ) ? Vector3.up * Mathf.Sin(Time.time * 100f) * 0.02f : Vector3.zero);

        door.transform.localEulerAngles = Vector3.up * doorT * 120f;
    }

    /// <summary>
    /// For printing: 0 if not currently printing, or the print progress otherwise.<br/>
    /// The print duration is currently hardcoded to ~27.3s.
    /// </summary>
    public float PrintT => (!isPrinting.Value) ? 0f : Mathf.Clamp01(
        (Time.time - ServerTimeManager.ToLocalTime(serverTimePrintStateChanged.Value)) / 27.3f
    );

    void StartButtonClicked()
    {
        // Checked locally first so a click only sends the RPC when this peer sees the print as
        // ready. The server then checks its own value again.
        if (readyToPrint)
            StartPrinting();
    }

    [ServerRpc(RequireOwnership = false)]
    void StartPrinting()
    {
        Debug.Log($"StartPrinting readyToPrint={readyToPrint}");
        if (!readyToPrint)
            return;

        isPrinting.Value = true;
        // A new start time resets PrintT to 0 on every peer. isPrinting is set with it, because
        // PrintT reads 0 while isPrinting is false.
        serverTimePrintStateChanged.Value = Time.time;
        pendingSpawn = true;
    }

    void CloseButtonClicked()
    {
        if (waitingForClose)
            ResetPrint();
    }

    [ServerRpc(RequireOwnership = false)]
    void ResetPrint()
    {
        // Rejects the reset unless the server's own view shows the print finished.
        if (!waitingForClose)
            return;

        isPrinting.Value = false;
        serverTimePrintStateChanged.Value = Time.time;
    }

    void TryCreateItem()
    {
        if(IsController && blueprintSlot.container[0] != null && pendingSpawn)
        {
            pendingSpawn = false;
            // The output item's id comes from the blueprint's durability value, rounded to an int.
            int uid = Mathf.RoundToInt(blueprintSlot.container[0].durability);

            // Destroys one unit of the blueprint before spawning, so the slot empties and this
            // branch cannot repeat for it.
            ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction(){
                sourceContainerId = blueprintSlot.container.id.Value,
                sourceIndex = 0,
                sourceItem = blueprintSlot.container[0],
                sourceAmt = 1,
                destContainerId = ContainerManager.SPECIALDEST_DESTROY
            });

            // Spawn in the microwaved item!
            ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction(){
                sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,
                sourceItem = new Item()
                {
                    id = uid,
                    count = 1,
                    durability = 1f
                },
                dropWp = printOutputSpot.position
            });

            ingredientsBehavior.ClearIngredients();
        }
    }
}
