/*
 * Runs one mission scene from start to payout. Clicks, or autopilot after a stretch without
 * clicks, send a NavMeshAgent player to a point. While it walks, Update switches between dry,
 * wading and swimming speeds, and reveals and activates nearby curios. Curio activation changes
 * counters in the serializable GameData, and those counters feed the player's speed (through
 * carried load), the fog-of-war sight radius and the end-of-mission split. Dialogs run as one
 * coroutine at a time and wait on ChatReply for yes/no branches. Sounds come from a reusable
 * AudioSource pool, and most UI pieces are reached by string through GetComponentByTag, so
 * pluggableList must be filled before Awake runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using System.IO;
using System.Security.Cryptography;
using UnityEngine.EventSystems;
using UnityEngine.Audio;
using System;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;
using Slider = UnityEngine.UI.Slider;
using NavMeshPlus.Components;
using UnityEngine.AI;
using Toggle = UnityEngine.UI.Toggle;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;
using UnityEngine.InputSystem;
using TMPro;
using Unity.Mathematics;

public partial class GameManager : MonoBehaviour
{
    // The main game manager. Controls the mission flow, the chat, audio and the fog of war.

    #region Public
    public LevelAndData[] levels;
    /// <summary>
    /// Searched by tag in GetTextByTag. Each entry's languages array is indexed by
    /// gameData.chosenLanguage, so every entry needs a string at index 0 and index 1.
    /// </summary>
    public WordData[] allText;
    /// <summary>
    /// Searched in order by GetAudioClipByName, so with duplicate tags the first entry wins.
    /// </summary>
    public TaggedSounds[] allSounds;
    /// <summary>
    /// Searched by tag in ApplyEventToEchoWaitList; only the first match with a given tag is ever
    /// shown.
    /// </summary>
    public HScene[] allHScenes;
    /// <summary>
    /// Indexes 0 to 2 are fill bars driven by UpdateMechanicStatUI (equipment, mission treasure,
    /// food). ActivateCurio only flashes indexes 3, 4 and 5, so the array needs at least six
    /// entries.
    /// </summary>
    public Image[] mechanicStatBars;

    /// <summary>
    /// Registry read by GetComponentByTag. Callers cast the returned Component straight to Slider,
    /// Image, ParticleSystem and so on, so each entry must hold the type its tag's callers expect.
    /// </summary>
    public List<ComponentAndTag> pluggableList;
    /// <summary>
    /// Assigned in Awake without any check, so the last GameManager to wake becomes the instance.
    /// </summary>
    public static GameManager Instance;

    /// <summary>
    /// Index 0 is shown while MarkBusy holds the player, and index 1 once it lets go.
    /// </summary>
    [SerializeField] Sprite[] activeAndInactiveImage;
    [Tooltip("0Audio, 1Curios")]
    public Transform[] pools;
    [Tooltip("The first one is the reference")]
    public List<AudioSource> runTimeAudioPrefabs = new List<AudioSource>();
    /// <summary>
    /// GamePlayVictory and PayOutMission index this list up to 9, so it needs at least ten entries.
    /// Index 5 must carry a Slider and text children at 3, 4 and 5, and index 9 must carry a
    /// TextMeshProUGUI.
    /// </summary>
    public List<RectTransform> missionEndUIItems = new List<RectTransform>();
    /// <summary>
    /// SetLanguage writes indexes 0 to 11, one per textPairs pair.
    /// </summary>
    public TextMeshProUGUI[] translateableUI;
    /// <summary>
    /// Written to and read from JSON by SaveGame and LoadGame. LoadGame and DeleteSaveFile replace
    /// the whole object, so nothing should keep a reference to an older instance.
    /// </summary>
    public GameData gameData;
    /// <summary>
    /// Handed to ConvertTilesToInvisible in Awake, which expects sprite tiles two levels under its
    /// first child.
    /// </summary>
    public Transform currentLevel;


    /// <summary>
    /// Treasure picked up in the current mission only. ActivateCurio adds to it, PayOutMission
    /// splits it and sets it back to 0, and it also counts toward the load in CalculateWeight.
    /// </summary>
    int currentMissionTreasure = 0;


    /// <summary>
    /// Real time of the last start click or save. SaveGame adds the time since then to timePlayed
    /// and resets it, so no stretch is counted twice.
    /// </summary>
    float gameStartedTime = 0f;
    /// <summary>
    /// currentAction holds one of these states. Update's water logic never overrides CantMove, and
    /// MarkBusy always returns to Free when its timer ends.
    /// </summary>
    public enum SalvorAction
    {
        Free,
        CantMove,
        Interacting,
        Swimming,
        InteractingAndCantMove,
        Wading,
        Typing

    }
    #endregion
    #region Private
    /// <summary>
    /// Taken from GetComponent&lt;Camera&gt; in Awake, so this component must sit on the camera
    /// object. FixedUpdate moves this camera's transform to follow the player.
    /// </summary>
    Camera mainCam;
    /// <summary>
    /// Found by the "Player" tag in Awake; the object must carry a NavMeshAgent or Awake fails.
    /// </summary>
    GameObject player;
    /// <summary>
    /// Agent speed at Awake, before any multiplier. Every later speed is startSpeed times a state
    /// multiplier times CalculateWeight.
    /// </summary>
    float startSpeed;
     NavMeshAgent playerAgent;

    /// <summary>
    /// Vector3.zero means "no destination". Update steers and runs all movement-based detection
    /// only while this is non-zero, so the world origin itself can never be a walk target.
    /// </summary>
    Vector3 agentEndPoint;


    /// <summary>
    /// World distance the player must move from lastStepVector before another footstep sound plays.
    /// </summary>
    float stepDistanceMax = 0.45f;
    Vector3 lastStepVector;

    /// <summary>
    /// Enabled in OnEnable and disabled in OnDisable. Its started handler is attached once, in the
    /// first FixedUpdate.
    /// </summary>
    [SerializeField] InputAction inputClick;
    /// <summary>
    /// Keeps FixedUpdate from adding the click handler more than once.
    /// </summary>
    bool clickSubscribed;

   
    #endregion
    #region Debug




    [Header("Debug Values")]
    [SerializeField] SalvorAction currentAction;
    /// <summary>
    /// Inspector mirror of the agent speed. Only SetPlayerSpeedWithMulti updates it, so it does not
    /// follow the ramp steps inside HardDropPlayerSpeedWithMulti.
    /// </summary>
    [SerializeField] float currentPlayerSpeed;
    /// <summary>
    /// PluginTextCartridge ignores a call for this same object. A "No" answer sets it back to null
    /// so the object can start its dialog again.
    /// </summary>
    [SerializeField] GameObject lastInteractedObject;

  
    /// <summary>
    /// Raised when CastAudioClip starts a source and lowered when that source's release coroutine
    /// runs, so it counts sources currently playing.
    /// </summary>
    [SerializeField] int activeAudioClips;
    /// <summary>
    /// Handle of the running dialog coroutine; PluginTextCartridge stops it before starting a new
    /// one.
    /// </summary>
    Coroutine activeConversation;

    // Some text and calling by level
    List<string[]> nameChoices = new List<string[]>() { new string[] { "Dispatch"}, new string[] { "Sir" }, new string[] { 
        "Delusria" }, new string[] { "Honey", "Sweetie", "Darling" } };

    /// <summary>
    /// Parallel to nameChoices and picked when chosenLanguage is 1. Both lists have four rows
    /// indexed by gameData.calledNameLevel, so that value must stay between 0 and 3. LoadGame
    /// replaces row 2 in both with the player's chosen name.
    /// </summary>
    List < string[]> nameChoicesJapanese = new List<string[]>() { new string[] { "派遣" }, new string[] { "サー" }, new string[] {
        "Delusria" }, new string[] { "彼氏", "愛しい", "ダーリン" } };
    



    /// <summary>
    /// Dialog answer channel. "" means still waiting, "0" or "1" comes from ChatReply, and "break"
    /// makes a waiting dialog leave through yield break.
    /// </summary>
    string answerYN = "";
    /// <summary>
    /// Each of these three handles lets its method stop the previous coroutine of the same kind
    /// before starting a new one.
    /// </summary>
    Coroutine spikeSpeedCor;
    Coroutine busyCoroutine;
    Coroutine hSceneCoolDown;
    /// <summary>
    /// Real time after which Update reapplies the speed for the current state. RestartSpeedCheck
    /// pushes it 2 s ahead.
    /// </summary>
    float nextSpeedCheckTime = 0f;
    /// <summary>
    /// Real time after which Update turns autopilot on: 30 s after RestartGame and 15 s after every
    /// click.
    /// </summary>
    float autoPilotStartTime = 0f;
    /// <summary>
    /// While true, every speed multiplier is scaled by 0.75, and FindNearestCurio keeps choosing
    /// targets.
    /// </summary>
    bool autoPilot = false;


    /// <summary>
    /// Result of the last click raycast. UIButtonWasClicked clears it so a pending DelaySet in
    /// MouseClick does not walk.
    /// </summary>
    RaycastHit2D moveDestinationHit;
    /// <summary>
    /// Curio picked by the last click. Update plugs its interaction text once the player comes
    /// within 1 unit, then clears it.
    /// </summary>
    GameObject targetObj;
    /// <summary>
    /// Time of the last CastAudioClip call. It is updated even when a call plays nothing, and it
    /// throttles non-stacked sounds.
    /// </summary>
    float lastAudioCasted;

    /// <summary>
    /// Built in Awake from Application.persistentDataPath; SaveGame, LoadGame and DeleteSaveFile
    /// all use this one file.
    /// </summary>
    string saveFilePath;

    #region Fog of War

    /// <summary>
    /// Written with SetPixel, so the texture asset must be CPU-readable. Its width and height set
    /// pixelScale.
    /// </summary>
    public Texture2D fogOfWarTexture;
    // The mask sprite built last from the texture
    Sprite fogOfWarSprite;
    // Keeps track of scales
    Vector2 worldScale;
    /// <summary>
    /// Texture size in pixels. worldScale is the same area in world units, at 100 pixels per unit
    /// times the mask object's local scale.
    /// </summary>
    Vector2Int pixelScale;

    // Base sight distance
    float startSightDistance = 2f;
    /// <summary>
    /// Set by CalculateSightRange from the equipment count. The revealed radius is
    /// startSightDistance times this value.
    /// </summary>
    float currentSightDistanceMulti = 1f;
    /// <summary>
    /// The endless reveal loop. InitiateFogParts stops it before starting a new one, so a restart
    /// never leaves two loops running.
    /// </summary>
    Coroutine fogOfWarCoroutine;
    #endregion
    #endregion
    /// <summary>
    /// The order matters here. The instance, camera and agent are cached first because SetVolume,
    /// ConvertTilesToInvisible and RestartGame use them.
    /// </summary>
    private void Awake()
    {
        // Setting our instance of the GameManager to this singleton
        Instance = this;
        // One fixed file name under the platform's persistent data folder.
        saveFilePath = Path.Combine(Application.persistentDataPath, "SaveData.json");

        // Cache the main camera and the player
        mainCam = GetComponent<Camera>();
        player = GameObject.FindGameObjectWithTag("Player");
        playerAgent = player.GetComponent<NavMeshAgent>();
        // Captured before any multiplier is applied, so it stays the unscaled base speed.
        startSpeed = playerAgent.speed;
        // With rotation and up-axis updates off, the agent moves the object in the XY plane
        // without turning it, which a 2D NavMeshPlus setup needs.
        playerAgent.updateRotation = false;
        playerAgent.updateUpAxis = false;


        // Audio
        ((Slider)GetComponentByTag("volumeSlider")).value = 1f;
        // The slider was just set to 1, so SetVolume copies full volume into
        // gameData.chosenVolume. A fresh session starts loud until LoadGame restores the saved
        // value.
        SetVolume();
        ConvertTilesToInvisible(currentLevel);

        // Resets the mission state and starts the StartUp fade, which holds the player for several
        // seconds.
        RestartGame();
    }

    // Update is called once per frame
    void Update()
    {

        // The whole block, covering steering, water states, speed checks, curio detection and
        // reaching a clicked target, runs only while a destination is set. Footsteps, the
        // autopilot timer and the spectrum beam below run every frame.
        if (agentEndPoint != Vector3.zero)
        {
            // The destination is sent again every frame, so a change to agentEndPoint takes effect
            // on the next frame.
            playerAgent.SetDestination(agentEndPoint);
            // See if we are close enough to stop at the target position
            if (playerAgent.stoppingDistance > Vector2.Distance(agentEndPoint, playerAgent.transform.position))
            {
                // Within stopping distance (measured in 2D) the destination is cleared, and this
                // block stops running from the next frame. Example: a stopping distance of 0.5
                // with the player 0.3 away clears it.
                SetMoveDestination(Vector3.zero);
            }
               
            // Detecting the water mask
            NavMeshHit navHit;
            // navHit.mask reports the nav area under the agent. Value 8 takes the wading branch,
            // 16 the swimming branch, and any other value counts as dry ground.
            playerAgent.SamplePathPosition(0, 0.1f, out navHit);
                
            if (navHit.mask == 8)
            { 
                // Each state runs its switch once, on entry, and never overrides CantMove while
                // MarkBusy holds the player.
                if (currentAction != SalvorAction.Wading && currentAction != SalvorAction.CantMove)
                {
                    // The exit sound plays only when going from swimming to wading, not from dry
                    // ground to wading.
                    if (currentAction == SalvorAction.Swimming)
                    {
                        CastAudioClip(GetAudioClipByName("ExitWater"),playerAgent.transform.position);
                    }
                    currentAction = SalvorAction.Wading;
                    // Wading sets its speed at once, while entering or leaving deep water ramps it
                    // through HardDropPlayerSpeedWithMulti.
                    SetPlayerSpeedWithMulti(0.8f);
                    // The ramp in HardDropPlayerSpeedWithMulti takes 10 × 0.15 = 1.5 s, so this 2
                    // s delay keeps the periodic speed check from cutting into it.
                    RestartSpeedCheck();
                }
            }
            else if (navHit.mask == 16)
            {
                if (currentAction != SalvorAction.Swimming && currentAction != SalvorAction.CantMove)
                {
                    currentAction = SalvorAction.Swimming;
                    CastAudioClip(GetAudioClipByName("EnterIntoWater"), playerAgent.transform.position);
                    // Shows the swimming echo image without marking the player busy and without
                    // resetting movement.
                    ApplyEventToEchoWaitList("Deep Swimming", player.transform,false,false);
                    HardDropPlayerSpeedWithMulti(0.4f);
                    RestartSpeedCheck();
                }
            }
            else
            {
                // Dry ground ends only a water state, so a Free or CantMove player passes through
                // here untouched.
                if (currentAction == SalvorAction.Wading || currentAction == SalvorAction.Swimming)
                {
                    currentAction = SalvorAction.Free;
                    CastAudioClip(GetAudioClipByName("ExitWater"), playerAgent.transform.position);
                    ApplyEventToEchoWaitList("Idle Search", player.transform,false,false);
                    HardDropPlayerSpeedWithMulti(1f);
                    RestartSpeedCheck();
                }
            }


            // About every 2 s the expected speed is worked out again and compared exactly with the
            // agent's speed. This picks up load changes from gained or spent items. A CantMove
            // player keeps whatever speed it has.
            if (nextSpeedCheckTime < Time.realtimeSinceStartup)
            {
                // Both sides use the same formula, so they match exactly unless the load,
                // autopilot or a ramp changed the agent's speed.
                if (currentAction == SalvorAction.Free && GetPlayerMultiSpeed(1f) != GetPlayerSpeed())
                {
                    SetPlayerSpeedWithMulti(1f);
                }
                else if (currentAction == SalvorAction.Wading && GetPlayerMultiSpeed(0.8f) != GetPlayerSpeed())
                {
                    SetPlayerSpeedWithMulti(0.8f);
                }
                else if (currentAction == SalvorAction.Swimming && GetPlayerMultiSpeed(0.4f) != GetPlayerSpeed())
                {
                    SetPlayerSpeedWithMulti(0.4f);
                }
                // Reschedules even when nothing changed, so the check runs every 2 s at most.
                RestartSpeedCheck();
            }



            // For Radar Detection
         
            Collider2D[] cols = Physics2D.OverlapCircleAll(player.transform.position, 1.5f,layerMask:64);
            // Radar pass: colliders within 1.5 units on layer mask 64, the mask the curio searches
            // below also use.
            if (cols.Length > 0) 
            { 
            for (int i =0; i < cols.Length; i++)
            {
                // cS is null for a collider without CurioScript. The branches below read it only
                // after a tag check.
                CurioScript cS = cols[i].gameObject.GetComponent<CurioScript>();

                // Detecting the floors of curios out of the player's mask
                if (cols[i].tag == "CurioObject" && !cS.identified)
                {
                    // Only the first detection, when the sprite is not yet the unidentified one,
                    // plays the radar effect and sound. A curio that stays in range does not
                    // trigger it again every frame.
                    if (cS.displaySprite.sprite != cS.unidentifiedSprite)
                    {
                        cS.displaySprite.sprite = cS.unidentifiedSprite;

                        // Moves the radar particle system to the salvor when a spot is detected
                        GetComponentByTag("radarParticleSystem").transform.position = playerAgent.transform.position;
                        ((ParticleSystem)GetComponentByTag("radarParticleSystem")).Play();
                        CastAudioClip(GetAudioClipByName("RadarDetect"), player.transform.position);

                    }
                }



                    // Curio detection
                    else if (cols[i].tag == "TalkPoint" && (Vector3.Distance(cS.transform.position, player.transform.position) < cS.circleCollider.radius))
                {
                    // A "TalkPoint" collider activates once the player is inside its own circle
                    // radius. ActivateCurio itself ignores untagged curios and those with an
                    // hScene set.
                    ActivateCurio(cS);
                    
                }

            }
                // Detection of identifiables with higher precision

                // Detecting the floor objects for curios
                cols = Physics2D.OverlapCircleAll(player.transform.position, 0.5f);
                // A tighter 0.5-unit pass on every layer identifies curios. Marking them
                // identified makes this run once per curio. A curio without identifyText is never
                // marked and gets checked again every frame.
                for (int i = 0; i < cols.Length; i++)
                {
                    CurioScript cS = cols[i].gameObject.GetComponent<CurioScript>();
                    if (cols[i].tag == "CurioObject" && cS != null && !cS.identified)
                    {
                        if (cS.identifyText != null)
                        {
                            cS.displaySprite.sprite = cS.identifiedSprite;
                            // The identify flag keeps this text from recording the object as
                            // lastInteractedObject, so a later click on the same curio can still
                            // start its interaction dialog.
                            PluginTextCartridge(cS.identifyText,cols[i].transform,true);
                            cS.identified = true;

                        }
                    }
                }
            }

            // Removing clicked object outlines when our player is near
            if (targetObj != null && Vector2.Distance(player.transform.position, targetObj.transform.position) < 1f)
            {
                // The target is cleared before its text is plugged, so the interaction fires once
                // per click even though this check runs every frame.
                CurioScript cS = targetObj.GetComponent<CurioScript>();
                targetObj = null;
                // Do player detected thing
                PluginTextCartridge(cS.interactionText, cS.transform);
              
            }


        }
     

        // Footsteps are measured by distance moved rather than time, so they also play while an
        // ongoing speed ramp is running.
        if (Vector2.Distance(player.transform.position,lastStepVector) > stepDistanceMax)
        {
            // The step sound is non-stacked, so CastAudioClip returns null when any sound started
            // less than 1/40 s ago; hence the null check below.
            AudioSource stepSource = CastAudioClip(CastStepSound(player.transform.position),player.transform.position,false);
            if (stepSource != null)
            {
                // Each step gets a random pitch between 0.9 and 1.1.
                stepSource.pitch =( 1 + UnityEngine.Random.Range(-0.1f,0.1f));
            }
            
            // Voice Line
            if(UnityEngine.Random.value < 0.01f)
            {
                // About one step in a hundred also plays "Deep Thud" at a varied pitch.
                CastAudioClip(GetAudioClipByName("Deep Thud"), player.transform.position).pitch = (1 + UnityEngine.Random.Range(-0.1f, 0.1f));
            }
            // The step origin moves only when a step sound is attempted, so the next step comes
            // after another 0.45 units.
            lastStepVector = player.transform.position;
        }

        

        // Autopilot turns on once the idle deadline passes. Every click in FixedUpdate pushes the
        // deadline 15 s ahead and turns autopilot off.
        if (!autoPilot && autoPilotStartTime < Time.realtimeSinceStartup)
        {
            SetAutoPilot(true);
        }


        // Getting the sound levels
        float[] spectrumData = new float[256];
        // GetSpectrumData needs a power-of-two array length between 64 and 8192, so 256 is valid.
        // Channel 1 is read with a triangle window.
        AudioListener.GetSpectrumData(spectrumData, 1, FFTWindow.Triangle);


        for (int i = 0; i < spectrumData.Length; i++)
        {
            float amountPositive = 0f;
            float strength = 50000f;
            // Beam points 1 to 10 each follow one fixed spectrum bin, in the order 100, 80, 60,
            // 40, 20, 30, 50, 70, 90, 110. Odd points go up and even points go down, which forms a
            // zigzag. Point 0 is never touched, so the LineRenderer needs at least 11 positions.
            LineRenderer targetBeam = (LineRenderer)GetComponentByTag("audioSpectrumBeam");
            // A bin value is scaled by 50000 and capped at 70. Example: 0.001 gives 50, and 0.002
            // would give 100, which is capped to 70.
            if ((amountPositive = ((spectrumData[100]) * strength)) > 70f)
            {
                amountPositive = 70f;
            }
            // Adding the difference replaces only y, so the point ends at (x, amountPositive, z)
            // and keeps its x and z.
            targetBeam.SetPosition(1, targetBeam.GetPosition(1) + new Vector3(0f, amountPositive - targetBeam.GetPosition(1).y, 0f));


            if ((amountPositive = ((spectrumData[80]) * strength)) > 70f)
            {
                amountPositive = 70f;
            }
            targetBeam.SetPosition(2, targetBeam.GetPosition(2) + new Vector3(0f, (amountPositive * -1) - targetBeam.GetPosition(2).y, 0f));

            if ((amountPositive = ((spectrumData[60]) * strength)) > 70f)
            {
                amountPositive = 70f;
            }
            targetBeam.SetPosition(3, targetBeam.GetPosition(3) + new Vector3(0f, amountPositive - targetBeam.GetPosition(3).y, 0f));

            if ((amountPositive = ((spectrumData[40]) * strength)) > 70f)
            {
                amountPositive = 70f;
            }
            targetBeam.SetPosition(4, targetBeam.GetPosition(4) + new Vector3(0f, (amountPositive* -1) - targetBeam.GetPosition(4).y, 0f));

            if ((amountPositive = ((spectrumData[20]) * strength)) > 70f)
            {
                amountPositive = 70f;
            }
            targetBeam.SetPosition(5, targetBeam.GetPosition(5) + new Vector3(0f, amountPositive - targetBeam.GetPosition(5).y, 0f));

            if ((amountPositive = ((spectrumData[30]) * strength)) > 70f)
            {
                amountPositive = 70f;
            }
            targetBeam.SetPosition(6, targetBeam.GetPosition(6) + new Vector3(0f, (amountPositive * -1) - targetBeam.GetPosition(6).y, 0f));


            if ((amountPositive = ((spectrumData[50]) * strength)) > 70f)
            {
                amountPositive = 70f;
            }
            targetBeam.SetPosition(7, targetBeam.GetPosition(7) + new Vector3(0f, amountPositive - targetBeam.GetPosition(7).y, 0f));

            if ((amountPositive = ((spectrumData[70]) * strength)) > 70f)
            {
                amountPositive = 70f;
            }
            targetBeam.SetPosition(8, targetBeam.GetPosition(8) + new Vector3(0f, (amountPositive * -1) - targetBeam.GetPosition(8).y, 0f));


            if ((amountPositive = ((spectrumData[90]) * strength)) > 70f)
            {
                amountPositive = 70f;
            }
            targetBeam.SetPosition(9, targetBeam.GetPosition(9) + new Vector3(0f, amountPositive - targetBeam.GetPosition(9).y, 0f));

            if ((amountPositive = ((spectrumData[110]) * strength)) > 70f)
            {
                amountPositive = 70f;
            }
            targetBeam.SetPosition(10, targetBeam.GetPosition(10) + new Vector3(0f, (amountPositive * -1) - targetBeam.GetPosition(10).y, 0f));
        }

    }
    /// <summary>
    /// Only empties the chat text.
    /// </summary>
    void StartMission()
    {
        ClearTextBox();

    }
    /// <summary>
    /// Plays a TextCartridge as a chat coroutine and stops any dialog already running. A call for
    /// the same transform as the last interaction returns at once. Each conversation entry has an
    /// initialSpeak (a tag plus per-language text) and yes/no replies, and the last answer selects
    /// which following entries run.
    /// </summary>
    public void PluginTextCartridge(TextCartridge _textCartridge, Transform _tra, bool _identifyText = false)
    {
        
        if (lastInteractedObject == _tra.gameObject)
        {
            return;
        }
            if (!_identifyText)
        {
                lastInteractedObject = _tra.gameObject;
        }
        // The local coroutine reads _textCartridge and _tra from the enclosing call, so each run
        // keeps its own cartridge and object.
        IEnumerator IterateDialog()
        {
            Debug.Log("111 convo: " + _textCartridge);
      
            // Starts true, so the first entry that runs must be one flagged for the yes branch.
            bool calledByYesClick = true;

            for (int i = 0; i < _textCartridge.chatConversation.Length; i++)
            {
                // Finding the correct scripted bit the InitialSpeaker needs to speak
                for (int x = i; x < _textCartridge.chatConversation.Length; x++)
                {
                    Debug.Log("111: " + _textCartridge.chatConversation[i].initialSpeak.tag + " " + _textCartridge.chatConversation[i].calledByYesClick + " cal: " + calledByYesClick);
                    // This moves i forward to the next entry whose calledByYesClick matches the
                    // last answer. Example: entries flagged [yes, no, yes]. After entry 0 is
                    // answered No, entry 1 runs. Had the answer been Yes, entry 1 would be skipped
                    // and entry 2 would run.
                    if (_textCartridge.chatConversation[i].calledByYesClick == calledByYesClick)
                    {
                        break;
                    }
                    i++;
                }
                // No entry is left for the chosen branch
                if (i == _textCartridge.chatConversation.Length)
                {
                    // No entry matches the current branch, so the dialog ends quietly.
                    yield break;
                }
                SetActiveYesAndNoButtons(false);

                // Entries with text go through a fake typing delay and are then posted. Entries
                // with no text use their tag as a command: door, curio, startWait or stopWait.
                if (_textCartridge.chatConversation[i].initialSpeak.languages.Length > 0)
                {
                    yield return new WaitForSeconds(1f);

                    // Fake loading bar before we even send the first current message
                    switch (_textCartridge.chatConversation[i].initialSpeak.tag)
                    {
                        case "her END":
                        case "her":
                            // Play Typing Animation
                            DisplayText("replaceTyping", "");
                            // Shows an indicator line first; "replaceTyping" removes it again
                            // before the real message is posted.
                            DisplayText("typing", GetTextByTag("She is typing..."));
                            CastAudioClip(GetAudioClipByName("HerTypingSound"),player.transform.position);
                            break;
                        case "you END":
                        case "you":
                            DisplayText("replaceTyping", "");
                            DisplayText("typing", GetTextByTag("You are typing..."));
                            CastAudioClip(GetAudioClipByName("YNTypingSounds"),player.transform.position);
                            break;
                        case "event END":
                        case "event":
                        case "curio END":
                        case "curio":
                            Debug.LogError("Here? langs are greater than 0 for: " + _textCartridge.chatConversation[i].initialSpeak.tag);
                            // For event and curio tags, the first language string is used as an
                            // HScene tag rather than shown as text. The player is held for 8 s and
                            // the curio on _tra is activated.
                            ApplyEventToEchoWaitList(_textCartridge.chatConversation[i].initialSpeak.languages[0],_tra);
                            MarkBusy(8f);
                            ActivateCurio(_tra.GetComponent<CurioScript>());
                                break;
                        default:
                            Debug.LogError("Did not recognize tag: " + _textCartridge.chatConversation[i].initialSpeak.tag);
                            break;
                    }
                    // The gap between the typing indicator and the message is 1.75 s, after the
                    // earlier 1 s pause.
                    yield return new WaitForSeconds(1.75f);


                    // Send initial message
                        DisplayText("replaceTyping", "");
                    // " END" is removed, so "her END" and "you END" post under the plain speaker
                    // names DisplayText knows.
                    DisplayText(_textCartridge.chatConversation[i].initialSpeak.tag.Replace(" END", ""), _textCartridge.chatConversation[i].initialSpeak.languages[gameData.chosenLanguage]);
                    CastAudioClip(GetAudioClipByName("HerSendMessageSound"),player.transform.position);
                }
                else if (_textCartridge.chatConversation[i].initialSpeak.tag.Contains("door"))
                {
                    // Clearing hScene gets past ActivateCurio's early return. A tag containing
                    // "END" then ends the dialog after the activation.
                    CurioScript cS = _tra.GetComponent<CurioScript>();
                    cS.hScene = null;
                    ActivateCurio(cS);

                    if (_textCartridge.chatConversation[i].initialSpeak.tag.Contains("END"))
                    {
                        yield break;
                    }
                }
                else if (_textCartridge.chatConversation[i].initialSpeak.tag.Contains("curio"))
                {
                    CurioScript cS = _tra.GetComponent<CurioScript>();
                    cS.hScene = null;
                    ActivateCurio(cS);
                    if (_textCartridge.chatConversation[i].initialSpeak.tag.Contains("END"))
                    {
                        yield break;
                    }
                }
                else if (_textCartridge.chatConversation[i].initialSpeak.tag == "startWait")
                {
                    // "startWait" holds the player for 30 s, and a later "stopWait" entry releases
                    // it.
                    CurioScript cS = _tra.GetComponent<CurioScript>();
                    CastAudioClip(cS.interactionSound,player.transform.position);
                    MarkBusy(30f);
                }
                else if (_textCartridge.chatConversation[i].initialSpeak.tag == "stopWait")
                {
                    CurioScript cS = _tra.GetComponent<CurioScript>();
                    CastAudioClip(cS.interactionSound,player.transform.position);
                    // MarkBusy(0) replaces the running busy timer with one of 0 to 1 s, so the
                    // player is freed almost at once.
                    MarkBusy(0f);
                }


                // Wait and let the player speak and display button responses if they have one
                if (_textCartridge.chatConversation[i].youRespondYes.languages.Length > 0)
                {
                    // Entries without a Yes reply go straight on to the next entry without showing
                    // buttons.
                    yield return new WaitForSeconds(2f);

                    // The answer is cleared before the buttons appear, so a click from earlier
                    // cannot count as this answer.
                    answerYN = "";
                    SetActiveYesAndNoButtons(true);

                // Condtional Branch Dialog system
                while (answerYN == "") 
                {
                    // Polls once per frame until ChatReply or a new dialog writes answerYN.
                    yield return null;
                }
                SetActiveYesAndNoButtons(false);

                // Used to break out of the dialog
                if (answerYN == "break")
                {
                    yield break;
                }
                // The answer is copied because answerYN can change during the 2 s typing wait
                // below.
                string finalAnswerYN = answerYN;

                // Typing Loading
                DisplayText("typing", GetTextByTag("You are typing..."));
                CastAudioClip(GetAudioClipByName("YNTypingSounds"),player.transform.position);
                yield return new WaitForSeconds(2f);
                DisplayText("replaceTyping", "");

                // "1" is Yes and any other value is No. A No also clears lastInteractedObject so
                // the same object can start its dialog again.
                if (finalAnswerYN == "1")
                {
                    calledByYesClick = true;
                    DisplayText("you", _textCartridge.chatConversation[i].youRespondYes.languages[gameData.chosenLanguage]);
                }
                else
                {
                    calledByYesClick = false;
                    DisplayText("you", _textCartridge.chatConversation[i].youRespondNo.languages[gameData.chosenLanguage]);
                    lastInteractedObject = null;
                }

                }
            }

        }
        // Setting "break" makes any waiting loop exit if it runs again. The new coroutine clears
        // answerYN before it waits for its own answer.
        answerYN = "break";
        if (activeConversation != null)
        {
            StopCoroutine(activeConversation);
        }
      activeConversation =  StartCoroutine(IterateDialog());
        
    }

    /// <summary>
    /// Returns the nearest object on layer mask 64 within 999 units by straight-line distance, or
    /// null if there is none. Unlike FindNearestCurio, it does not check whether the nav mesh can
    /// reach it.
    /// </summary>
    public GameObject GetClosestCurio()
    {
        GameObject closestCurio = null;
        float shortestDistance = float.MaxValue;
        Collider2D[] cols = Physics2D.OverlapCircleAll(player.transform.position, 999f, layerMask: 64);
        for (int i = 0; i < cols.Length; i++)
        {
            float distance = Vector2.Distance(cols[i].transform.position, player.transform.position);
            if (distance < shortestDistance)
            {
                closestCurio = cols[i].gameObject;
                shortestDistance = distance;
            }
        }
        return closestCurio;
    }
    public float GetPlayerSpeed()
    {
        return playerAgent.speed;
    }
    float CalculateWeight()
    {
        Debug.Log("111 weight: " + ((((currentMissionTreasure + gameData.equipmentCount) - 10) * 0.08f) * -1f  + 1f) + " vars: " + currentMissionTreasure + " " + gameData.equipmentCount);
        // Loads below 10 return 1 here, and a load of exactly 10 falls through to the formula,
        // which also gives 1.
        if (((currentMissionTreasure + gameData.equipmentCount) - 10) < 0)
        {
            return (1f);
        }
        // Speed multiplier from carried load: at or below 10 items it is 1; above that each extra
        // item takes 8% off. Example: 6 treasure plus 7 equipment is 13, (13-10)*0.08 = 0.24, so
        // 0.76. At 23 items it reaches zero and stays there, so the speed never goes negative.
        return   Mathf.Max( (((currentMissionTreasure + gameData.equipmentCount) - 10) * 0.08f) * -1f  + 1f, 0f) ;
    }

    /// <summary>
    /// Same formula as SetPlayerSpeedWithMulti but without applying it, so Update can compare.
    /// Example: startSpeed 3.5, multiplier 1, load 13 (weight 0.76) gives 2.66, or 3.5 × 0.75 ×
    /// 0.76 = 1.995 under autopilot.
    /// </summary>
    public float GetPlayerMultiSpeed(float _multi)
    {
        if (autoPilot)
        {
            _multi = _multi * 0.75f;
        }
       return ((startSpeed * _multi) * CalculateWeight());
    }
    /// <summary>
    /// Applies the speed at once and updates the inspector mirror.
    /// </summary>
    public void SetPlayerSpeedWithMulti(float _multi)
    {
        if (autoPilot)
        {
            _multi = _multi * 0.75f;
        }
        playerAgent.speed = (startSpeed * _multi) * CalculateWeight();
        currentPlayerSpeed = playerAgent.speed;
    }

    /// <summary>
    /// Drops the speed to 10% of the target and adds another 10% every 0.15 s for ten steps, then
    /// sets the exact value. Example: startSpeed 3.5, multiplier 0.4, weight 1 gives a target of
    /// 1.4, starting at 0.14 and rising by 0.14. The ramp steps skip the autopilot factor; the
    /// final SetPlayerSpeedWithMulti applies it.
    /// </summary>
    public void HardDropPlayerSpeedWithMulti(float _multi)
    {
        IEnumerator Drop()
        {

            // Drop player momentum
            playerAgent.speed = ((startSpeed * _multi) * CalculateWeight()) * 0.1f;

            // Raise to multi
            for (int i= 0; i < 10; i++)
            {
                yield return new WaitForSeconds(0.15f);
                playerAgent.speed = playerAgent.speed + (((startSpeed * _multi) * CalculateWeight()) * 0.1f);
            }
            SetPlayerSpeedWithMulti(_multi);
            spikeSpeedCor = null;
            yield break; 
        }

        // Only one ramp runs at a time; a new drop cancels the old ramp at whatever speed it had
        // reached.
        if (spikeSpeedCor != null)
        {
            StopCoroutine(spikeSpeedCor);
        }
        spikeSpeedCor = StartCoroutine(Drop());
    }

    /// <summary>
    /// Delays the next periodic speed check in Update by 2 real seconds.
    /// </summary>
    void RestartSpeedCheck()
    {
        nextSpeedCheckTime = Time.realtimeSinceStartup + 2f;
    }
    
    /// <summary>
    /// Sets CantMove and the busy icon. After _time plus a random 0 to 1 s it returns to Free,
    /// whatever the state was before, so a swimming player comes back as Free. Only one timer
    /// exists: a new call replaces the old one, so MarkBusy(0) ends a long hold early.
    /// </summary>
    void MarkBusy(float _time = 8f)
    {
        IEnumerator IgnorePlayer()
        {
            // Ignore player movement for the assigned time
            currentAction = SalvorAction.CantMove;

            ((Image)GetComponentByTag("activeImageComponent")).sprite = activeAndInactiveImage[0];
            yield return new WaitForSeconds(_time + UnityEngine.Random.Range(0f,1f));
            ((Image)GetComponentByTag("activeImageComponent")).sprite = activeAndInactiveImage[1];
            currentAction = SalvorAction.Free;
            yield break;
        }

        if (busyCoroutine != null)
        {
            StopCoroutine(busyCoroutine);
        }
      busyCoroutine =  StartCoroutine(IgnorePlayer());

    }
    /// <summary>
    /// Shows the HScene image for _hSceneTag on the echo graph. It can also send the player to _tra
    /// and hold them for 30 s. Those two steps run before the lookup, so an unknown tag still moves
    /// and holds the player.
    /// </summary>
    void ApplyEventToEchoWaitList(string _hSceneTag, Transform _tra, bool _activateBusy = true, bool _resetMovement = true)
    {
        if (_resetMovement)
        {
        SetMoveDestination(_tra.position);

        }
        if(_activateBusy)
        {
            MarkBusy(30f);
        }
        // The first HScene whose tag matches is used.
        HScene specialHScene = null;
        for(int i =0; i < allHScenes.Length; i++)
        {
            if (allHScenes[i].tag == _hSceneTag)
            {
                specialHScene = allHScenes[i];
                break;
            }
        }
        // An unknown tag only logs and leaves the image as it is.
        if (specialHScene == null) 
        {
            Debug.LogError("Did not recognize: " + _hSceneTag);
            return;
        }

        ((Image)GetComponentByTag("echoGraphDisplayImage")).sprite = specialHScene.hSceneImage;



        // Cooldown
        if (_hSceneTag != "Idle Search")
        {
        if (hSceneCoolDown != null)
            {
                StopCoroutine(hSceneCoolDown);
            }
          hSceneCoolDown =  StartCoroutine(CoolDown());
            IEnumerator CoolDown()
            {
                yield return new WaitForSeconds(20f);
                // The revert waits while the echo panel (the grandparent opened by TapEchoGraph)
                // is open, so the image does not change while it is being viewed.
                while (GetComponentByTag("echoGraphDisplayImage").transform.parent.parent.gameObject.activeSelf)
                {
                    yield return new WaitForSeconds(1f);
                }
         
                
                if (currentAction != SalvorAction.Swimming)
                {
                    // The revert moves the player to the spot it stands on, which replaces and so
                    // ends any walk in progress.
                    ApplyEventToEchoWaitList("Idle Search", player.transform, false,true);
                }
                else
                {
                    ApplyEventToEchoWaitList("Deep Swimming", player.transform, false,true);
                }


                yield break;
            }
        }


    }

    /// <summary>
    /// Runs a curio's effect by its tagIdent. Untagged curios and curios with an hScene only hide
    /// the lock-on marker. Two switches run in order inside a coroutine: the first gives feedback
    /// and waits, the second applies the reward once that wait is over. The curio is then hidden
    /// and the nav mesh rebuilt, except for a locked door or a return point.
    /// </summary>
    void ActivateCurio(CurioScript cS)
    {
        // Disposable Black Magic, but hey, no need for buttons!
        string tagIdent = cS.tagIdent;
        if (tagIdent == "untagged" || cS.hScene != null)
        {
            GetComponentByTag("lockOnSprite").gameObject.SetActive(false);
            return;
        }
        bool success = true;

        // The shared feedback: 4 s busy hold, flashing lock-on marker, and the curio's own
        // interaction sound.
        void ShowLockOnFeedback()
        {
            MarkBusy(4f);
            FlashImage(GetComponentByTag("lockOnSprite").gameObject, 4f);
            CastAudioClip(cS.interactionSound, player.transform.position);
        }

        IEnumerator ATag()
        {

            switch (tagIdent)
            {
                 case "treasure":
                    ShowLockOnFeedback();
                    FlashImage(mechanicStatBars[4].gameObject, 4f);
                    yield return new WaitForSeconds(4f);
                    break;

                 case "food":
                    ShowLockOnFeedback();
                    FlashImage(mechanicStatBars[5].gameObject, 4f);
                    yield return new WaitForSeconds(4f);
                    break;

                  case "door":
                    // Opening a door spends one equipment, which also shrinks sight. Example: 4
                    // equipment gives sight multiplier (4/4)+1 = 2, and after spending, 3/4 is 0
                    // in integer division, so the multiplier drops to 1.
                    if (gameData.equipmentCount > 0)
                    {
                        MarkBusy(4f);
                        FlashImage(GetComponentByTag("lockOnSprite").gameObject, 4f);
                        FlashImage(mechanicStatBars[3].gameObject, 4f);
                        CastAudioClip(cS.interactionSound,player.transform.position);
                        yield return new WaitForSeconds(4f);
                        gameData.equipmentCount -= 1;
                        CalculateSightRange();
                        UpdateMechanicStatUI(0);
                    }
                    else
                    {
                        success = false;
                        CastAudioClip(GetAudioClipByName("LockedDoor"),player.transform.position);
                    }
                    break;
                  // A return point is not hidden (success false). It closes the yes/no buttons and
                  // the echo panel and starts the ending sequence, whose MarkBusy(999) replaces
                  // the 4 s hold.
                  case "return":
                    MarkBusy(4f);
                    CastAudioClip(cS.interactionSound,player.transform.position);
                    success = false;
                        SetActiveYesAndNoButtons(false);
                        GetComponentByTag("echoGraphDisplayImage").transform.parent.parent.gameObject.SetActive(false);
                        BeginEndingUI();
                        yield return new WaitForSeconds(4f);
                    break;
                case "talk":
                    // "talk" clears the walk and target and hides the object at once. Its text is
                    // plugged in the second switch without any 4 s wait.
                    agentEndPoint = Vector3.zero;
                    // Ignore player movement for 2 seconds
                    targetObj = null;
                    MarkBusy(2f);
                    cS.gameObject.SetActive(false);
                    break;
                case "trash":
                        ShowLockOnFeedback();
                        yield return new WaitForSeconds(4f);
                        break;
                case "equipment":
                    ShowLockOnFeedback();
                    FlashImage(mechanicStatBars[3].gameObject, 4f);
                    yield return new WaitForSeconds(4f);
                    break;
                default:
                    Debug.LogError("Didn't recognize tagIdent: " + cS.tagIdent);

                    break;

            }

            // Rewards are applied only after the first switch's wait, so item counts and bars
            // change when the flash ends.
            switch (tagIdent)
            {
                    case "equipment":
                        gameData.equipmentCount += 1;
                        CalculateSightRange();
                        UpdateMechanicStatUI(0);
                        CastAudioClip(GetAudioClipByName("GainEquipment"),player.transform.position);
                        break;
                    case "treasure":
                        currentMissionTreasure += 1;
                        UpdateMechanicStatUI(1);
                        CastAudioClip(GetAudioClipByName("GainTreasure"),player.transform.position);

                        break;
                    case "food":
                        gameData.foodCount += 1;
                        UpdateMechanicStatUI(2);
                        CastAudioClip(GetAudioClipByName("GainFood"),player.transform.position);
                        break;
                 case "talk":
                    PluginTextCartridge(cS.interactionText, cS.transform);
                    break;
                case "trash":
                    CastAudioClip(GetAudioClipByName("FindTrash"), player.transform.position);
                    break;
                 case "return":
                    break;
                case "door":
                    break;
                default:
                    Debug.LogError("Didn't recognize tagIdent: " + cS.tagIdent);
                    break;
            }

            // Hiding the object and rebuilding the nav mesh opens the space it took, so a
            // picked-up item or opened door no longer blocks paths.
            if (success)
            {
                cS.gameObject.SetActive(false);
                BakeNavMesh();
            }


            
            // The lock-on marker is hidden whether or not the activation succeeded.
            GetComponentByTag("lockOnSprite").gameObject.SetActive(false);
            yield break;
        }

        // Clears the clicked target so Update does not also plug this curio's interaction text.
        targetObj = null;

        StartCoroutine(ATag());
        
    }

    /// <summary>
    /// Splits seconds into whole seconds and milliseconds and formats them as hh:mm:ss with smaller
    /// milliseconds. Example: 3725.5 gives "01:02:05.&lt;size=15&gt;500&lt;/size&gt;". Only the
    /// TimeSpan hours field is shown, so days are left out: 90000 s shows as 01:00:00.
    /// </summary>
    public static string ConvertSecondsToTimeSpan(float seconds)
    {
        int wholeSeconds = (int)Math.Floor(seconds);
        int milliseconds = (int)((seconds - wholeSeconds) * 1000f);
        TimeSpan time = TimeSpan.FromSeconds(wholeSeconds).Add(TimeSpan.FromMilliseconds(milliseconds));
        return string.Format("{0:D2}:{1:D2}:{2:D2}.<size=15>{3:D3}</size>", time.Hours, time.Minutes, time.Seconds, time.Milliseconds);
    }

    public void ClickStartButton()
    {
        // Starts the play-time span that SaveGame adds to timePlayed.
        gameStartedTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Rebuilds the whole NavMeshSurface, so the change covers every object added or removed since
    /// the last build.
    /// </summary>
    public void BakeNavMesh()
    {
        ((NavMeshSurface)GetComponentByTag("navMeshSurface")).BuildNavMesh();
    }


    // Grabs the list cleanly and will show extra effects 
    void MouseClick(Vector2 _mousePos, bool _effects = true)
    {
        // Plays a confirm sound, waits 0.25 s, then walks only if moveDestinationHit still holds a
        // collider. A UI button pressed in that window clears it and cancels the walk. The field
        // is read after the wait, so a newer click's hit is the one checked.
        IEnumerator DelaySet()
        {
            if (moveDestinationHit.collider != null && _effects)
            {
                CastAudioClip(GetAudioClipByName("ConfirmWalkPoint"),player.transform.position);

            }
            yield return new WaitForSeconds(0.25f);
            if (moveDestinationHit.collider != null)
            {
                SetMoveDestination(_mousePos);
            }
        }
        // The click particles play even when the click is then ignored as CantMove.
        if (_effects)
        {
            GetComponentByTag("clickMovementParticleSystem").transform.position = _mousePos;
            ((ParticleSystem)GetComponentByTag("clickMovementParticleSystem")).Play();
        }
        // A busy player ignores the click, and the lock-on target is left as it was.
        if (currentAction == SalvorAction.CantMove)
        {
            
            return;
        }
         // The ray starts at the click point; Vector3.forward has no 2D part, so the raycast has
         // zero length and returns only the collider under the point.
         moveDestinationHit = Physics2D.Raycast(_mousePos, Vector3.forward);
        if (!moveDestinationHit.collider)
        {
            return;
        }
        Debug.Log("111 hit col: " + moveDestinationHit.collider.gameObject);
        // Updates the lock-on target before the delayed walk, so a curio click both walks there
        // and marks it for Update's 1-unit check.
        LastClickedObj(moveDestinationHit.collider);
        StartCoroutine(DelaySet());


    }

    // For buttons
    public void UIButtonWasClicked()
    {
        // Buttons call this so the same click does not also act as a walk order through DelaySet.
        moveDestinationHit = new RaycastHit2D();
    }

    /// <summary>
    /// A curio gets the lock-on marker and becomes the target, and layer 0 clears both. A hit on
    /// any other layer keeps the previous target.
    /// </summary>
    void LastClickedObj(Collider2D _col)
    {
        // We hit a curio
        if (_col.tag == "CurioObject")
        {
            GetComponentByTag("lockOnSprite").transform.position = _col.transform.position;
            GetComponentByTag("lockOnSprite").gameObject.SetActive(true);
            targetObj = _col.gameObject;
        }
        else if (_col.gameObject.layer == 0)
        {
            targetObj = null;
            GetComponentByTag("lockOnSprite").gameObject.SetActive(false);

        }
    }
    /// <summary>
    /// Copies the slider into gameData and into every active pooled source. Inactive sources pick
    /// up the volume when CastAudioClip next uses them.
    /// </summary>
    public void SetVolume()
    {
        gameData.chosenVolume = ((Slider)GetComponentByTag("volumeSlider")).value;

        for (int i = 0; i < pools[0].childCount; i++)
        {
            if (pools[0].GetChild(i).gameObject.activeSelf)
            {
                pools[0].GetChild(i).GetComponent<AudioSource>().volume = ((Slider)GetComponentByTag("volumeSlider")).value;
            }
        }
    }

    /// <summary>
    /// Vector3.zero stops Update's movement block; any other point starts it.
    /// </summary>
    void SetMoveDestination(Vector3 _dest)
    {
        agentEndPoint = _dest;
    }
    private void OnEnable()
    {
        // The action only fires while enabled; its handler is added later in FixedUpdate.
        inputClick.Enable();
    }
    private void OnDisable()
    {
        inputClick.Disable();
    }
    /// <summary>
    /// Sets up a mission: autopilot after 30 s, Japanese UI when the stored language is 1, end
    /// screen hidden, chat reset with the depth line, four food, fog cleared, curios restored, idle
    /// echo image, then the StartUp fade.
    /// </summary>
    public void RestartGame()
    {
        autoPilotStartTime = Time.realtimeSinceStartup + 30f;
        if(gameData.chosenLanguage == 1)
        {
            SetLanguage(1);
            ((TMP_Dropdown)GetComponentByTag("languageDropDown")).value = 1;
        }

        // Deactivate done
        missionEndUIItems[0].gameObject.SetActive(false);
        // Items 0, 1, 2 and 9 are hidden here; items 3 to 8 are shown and hidden only by the end
        // sequence.
        missionEndUIItems[1].gameObject.SetActive(false);
        missionEndUIItems[2].gameObject.SetActive(false);
        missionEndUIItems[9].gameObject.SetActive(false);
        ClearTextBox();
        SetActiveYesAndNoButtons(false);
        // The depth shown always comes from levels[0], so that entry must exist.
        DisplayText("pc", GetTextByTag("Your salvor has touched down, depth ", gameData.chosenLanguage) + levels[0].levelInfo.levelDepth);
        // Food is set to 4 each mission, and a bar fill of 0.4 follows.
        gameData.foodCount= 4;
        UpdateMechanicStatUI(2);

        // Reset FOW too
        InitiateFogParts();

        // Reset Curios
        ResetCurios();

        // Idle Search
        ApplyEventToEchoWaitList("Idle Search", player.transform,false,true);


        // StartUp holds the player with MarkBusy for its fade and frees them at the end.
        StartCoroutine(StartUp());

    }

    /// <summary>
    /// Every child of "interactablesTransform" must carry a CurioScript. Each is marked
    /// unidentified, shows its undiscovered sprite when it has a display sprite, and is
    /// reactivated, which brings back curios ActivateCurio hid.
    /// </summary>
    void ResetCurios()
    {
        for (int i = 0; i < GetComponentByTag("interactablesTransform").transform.childCount; i++)
        {
            CurioScript cS = GetComponentByTag("interactablesTransform").transform.GetChild(i).GetComponent<CurioScript>();
            cS.identified = false;
            if(cS.displaySprite)
            {
            cS.displaySprite.sprite = cS.undiscoveredSprite;

            }
            cS.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// MarkBusy(999) holds the player through the summary until a later MarkBusy call, such as
    /// StartUp's after a restart, replaces it.
    /// </summary>
    public void BeginEndingUI()
    {
        // Fake loading
        MarkBusy(999f);

        StartCoroutine(GamePlayVictory());
    }
 

    /// <summary>
    /// Shows the slider value as your share and the rest as the salvor's. Example: 0.3 gives "30%"
    /// and "70%".
    /// </summary>
    public void UpdatePercentCut()
    {
        float newValue = gameData.yourPercentageCut = missionEndUIItems[5].GetComponent<Slider>().value;
        missionEndUIItems[5].GetChild(3).GetComponent<TextMeshProUGUI>().text = Mathf.RoundToInt(newValue * 100f) + "%";
        missionEndUIItems[5].GetChild(4).GetComponent<TextMeshProUGUI>().text = Mathf.RoundToInt((newValue-1f) * -1 * 100f) + "%";
    }

    /// <summary>
    /// Takes 4 food, and any shortfall comes out of the salvor's treasure. Example: food 1 and
    /// salvor treasure 2 gives food -3, so the salvor drops to -1, food to 0, and a game over is
    /// logged. The outcome is only logged.
    /// </summary>
    public void CheckFoodEat()
    {

        int LimitFood = 4;

        bool gameContinue = true;
        // Eating
        gameData.foodCount -= LimitFood;
        if (gameData.foodCount < 0)
        {
            gameData.salvorTreasureCount += gameData.foodCount;
            gameData.foodCount = 0;
        }
        if (gameData.salvorTreasureCount < 0) {
            gameContinue = false;
            // GAME OVER
            Debug.LogError("GAME OVER");
        }
        if (gameContinue)
        {
            Debug.Log("GAME SUCCESS!");

        }
    }

    /// <summary>
    /// Splits the mission treasure, pays both sides, applies food, then plays the end animation.
    /// </summary>
    public void PayOutMission()
    {
        CastAudioClip(GetAudioClipByName("PayOutMissionSound"), playerAgent.transform.position);

        // Your cut of the mission treasure, the rest is the salvor's
        int yourTreasure = Mathf.RoundToInt(currentMissionTreasure * gameData.yourPercentageCut);
        gameData.treasureCount += yourTreasure;
        gameData.salvorTreasureCount += currentMissionTreasure - yourTreasure;
        currentMissionTreasure = 0;
        UpdateMechanicStatUI(1);
        // Food is charged after the salvor's share is added, so the payout can cover a food
        // shortfall.
        CheckFoodEat();
        StartCoroutine(PostGame());
        
        IEnumerator PostGame()
        {
            GetComponentByTag("btnRestart").gameObject.SetActive(false);
            missionEndUIItems[9].gameObject.SetActive(false);

            // Walks backward from the last item down to index 1 with a sound and 0.25 s per step.
            // Only items above 2 are hidden, so the background items 0 to 2 stay up.
            for (int i = missionEndUIItems.Count -1; i > 0; i--)
            {

                // Keep these parts on
                if (i != 0 && i != 1 && i != 2)
                {
                    missionEndUIItems[i].gameObject.SetActive(false);
                }
                CastAudioClip(GetAudioClipByName("SpawnEndItem"),playerAgent.transform.position);

                yield return new WaitForSeconds(0.25f);
            }

            // The thank-you text starts fully transparent and gains 0.02 alpha per frame for 50
            // frames, ending opaque.
            TextMeshProUGUI textThankYou = missionEndUIItems[9].GetComponent<TextMeshProUGUI>();
            textThankYou.color = new Color(textThankYou.color.r,textThankYou.color.g,textThankYou.color.b, 0f);
            missionEndUIItems[9].gameObject.SetActive(true);

            for (int i = 0; i < 50; i++)
            {
                yield return null;
                textThankYou.color = new Color(textThankYou.color.r, textThankYou.color.g, textThankYou.color.b, textThankYou.color.a + 0.02f);

            }
            // The restart button appears only 2 s after the text is fully shown.
            yield return new WaitForSeconds(2f);
            GetComponentByTag("btnRestart").gameObject.SetActive(true);
            CastAudioClip(GetAudioClipByName("SpawnEndItem"),playerAgent.transform.position);



            yield break;

        }
    }

    #region Chat System
    /// <summary>
    /// Buttons pass 0 for No and 1 for Yes. The waiting dialog reads the string form, and the
    /// pending walk from the same click is cancelled.
    /// </summary>
    public void ChatReply(int _noOrYes)
    {
        answerYN = _noOrYes.ToString();
        UIButtonWasClicked();
    }

    void SetActiveYesAndNoButtons(bool _to)
    {
        // The yes/no group is shown and hidden only as a whole.
        GetComponentByTag("yesAndNoButtons").gameObject.SetActive(_to);
    }

    /// <summary>
    /// Posts a line, and after 1.5 s opens the echo panel with its frame fully filled. The cooldown
    /// in ApplyEventToEchoWaitList waits while this panel is open.
    /// </summary>
    public void TapEchoGraph()
    {
        UIButtonWasClicked();
        CastAudioClip(GetAudioClipByName("TapEchoGraph"), player.transform.position);

        StartCoroutine(Echo());
        IEnumerator Echo()
        {
            DisplayText("pc", GetTextByTag("You take an echograph of the situation...", gameData.chosenLanguage));
            yield return new WaitForSeconds(1.5f);
            Image echoFrame = GetComponentByTag("echoGraphDisplayImage").transform.parent.GetComponent<Image>();

            echoFrame.fillAmount = 1;
            echoFrame.transform.parent.gameObject.SetActive(true);
        }
    }


    private void FixedUpdate()
    {
        // The click handler is added once, on the first physics step. Each click walks toward the
        // mouse point, pushes autopilot 15 s away and turns autopilot off.
        if (!clickSubscribed)
        {
            clickSubscribed = true;
            inputClick.started += ctx => {
                    MouseClick(mainCam.ScreenToWorldPoint(Input.mousePosition)); autoPilotStartTime = Time.realtimeSinceStartup + 15f; if (autoPilot) { SetAutoPilot(false); };
             };
        }



        // The camera follows only when the player is more than 2 units from the screen point at
        // 1/2.75 of the width. It then moves 0.75% of the way per physics step toward the player
        // plus 1 unit on x, at z -5, so it lags and keeps the player left of centre.
        if (Vector2.Distance(mainCam.ScreenToWorldPoint(new Vector2(Screen.width/2.75f, Screen.height/2)), player.transform.position) > 2f)
        {
            mainCam.transform.position = Vector3.Lerp( mainCam.transform.position,new Vector3(player.transform.position.x + 1f,player.transform.position.y, -5),0.0075f);
        }
    }


    /// <summary>
    /// Replaces name placeholders, then appends one rich-text line styled by speaker.
    /// string.Replace swaps every "[name]" for the same single random pick, and "[Name]" gets its
    /// own pick. A language other than 0 or 1 gets no substitution.
    /// </summary>
    public void DisplayText(string _who, string _content)
    {
        // My name choice, if player initiated name, will show it
        if(gameData.chosenLanguage == 0)
        {
        // Each row of nameChoices can hold several names, and one is chosen at random for each
        // call.
        _content=_content.Replace("[name]", nameChoices[gameData.calledNameLevel][UnityEngine.Random.Range(0,nameChoices[gameData.calledNameLevel].Length)]);
                _content=_content.Replace("[Name]", nameChoices[gameData.calledNameLevel][UnityEngine.Random.Range(0,nameChoices[gameData.calledNameLevel].Length)]);

        }
        else if(gameData.chosenLanguage == 1)
        {
                _content=_content.Replace("[name]", nameChoicesJapanese[gameData.calledNameLevel][UnityEngine.Random.Range(0,nameChoicesJapanese[gameData.calledNameLevel].Length)]);
                _content=_content.Replace("[Name]", nameChoicesJapanese[gameData.calledNameLevel][UnityEngine.Random.Range(0,nameChoicesJapanese[gameData.calledNameLevel].Length)]);
        }



        switch (_who)
        {
            case "you":
                TextMeshProUGUI chatText = (TextMeshProUGUI)GetComponentByTag("chatText");
                // Each speaker has fixed alignment and colour; "pc" lines add an extra blank line
                // after them.
                chatText.text += "<align=right>"+ "<color=#98DDF0>You</color>: " + _content + "</align>\n";
                break;
            case "her":
                TextMeshProUGUI chatText2 = (TextMeshProUGUI)GetComponentByTag("chatText");
                chatText2.text += "<align=left>"+ "<color=#F05677>Her</color>: " + _content + "</align>\n";
                break;
            case "pc":
                TextMeshProUGUI chatText3 = (TextMeshProUGUI)GetComponentByTag("chatText");
                chatText3.text += "<align=left>" + "<color=#ffc565>" + _content + "</color></align>" + "\n\n";
                break;
            case "event":
                TextMeshProUGUI chatText4 = (TextMeshProUGUI)GetComponentByTag("chatText");
                chatText4.text += "<align=left>" + "<color=#F05677>" + _content + "</color></align>" + "\n";
                break;
            case "typing":
                TextMeshProUGUI chatText5 = (TextMeshProUGUI)GetComponentByTag("chatText");
                chatText5.text += "<align=left>" + "<color=grey>" + _content + "</color></align>" + "\n";
                break;
            case "replaceTyping":
                    TextMeshProUGUI chatText6 = (TextMeshProUGUI)GetComponentByTag("chatText");

                    // Every occurrence of the typing phrases in both languages is removed from the
                    // whole chat text.
                    chatText6.text = (chatText6.text.Replace("She is typing...","").Replace("You are typing...","").Replace("タイピング...","").Replace("彼女はタイプしている...",""));
                break;
            default:
                Debug.LogError("Could not find text for: " + _who + " content: " + _content);
                break;
        }

    }

    public void ClearTextBox()
    {
        // Clears the whole chat history.
        TextMeshProUGUI chatText = (TextMeshProUGUI)GetComponentByTag("chatText");
        chatText.text = "";
    }

    #endregion

    #region Mission Stat UI
    /// <summary>
    /// Sets a bar to count / 10, so 10 items fill it and 3 show 0.3. Slots other than 0, 1 and 2
    /// change nothing.
    /// </summary>
    public void UpdateMechanicStatUI(int _slotChoice)
    {
        if (_slotChoice == 0)
        {
            mechanicStatBars[_slotChoice].fillAmount = gameData.equipmentCount / 10f;
            return;
        }
        if (_slotChoice == 1)
         {
            mechanicStatBars[_slotChoice].fillAmount = currentMissionTreasure / 10f;
            return;
        }
        if (_slotChoice == 2)
        {
            mechanicStatBars[_slotChoice].fillAmount = gameData.foodCount / 10f;
        }
    }
    #endregion

    #region Game Controls

    /// <summary>
    /// Blinks the alpha from 0 up to 0.95 in 20 steps of 0.05 s, one second per cycle, until _time
    /// has passed, and always finishes the cycle in progress. Then it sets the alpha to 1. A
    /// SpriteRenderer is used if present, otherwise an Image. Example: 4 s gives four blinks.
    /// </summary>
    public void FlashImage(GameObject _obj, float _time)
    {
        IEnumerator IeFlash()
        {
            SpriteRenderer sR = _obj.GetComponent<SpriteRenderer>();
            Image iM = _obj.GetComponent<Image>();
            float stopTimer = Time.realtimeSinceStartup + _time;
                while (Time.realtimeSinceStartup < stopTimer)
                {
                    // Starting one step below 0 makes the first alpha 0, then each step adds 0.05 up
                    // to 0.95 before the next loop starts again.
                    float dir = -0.05f;
                    if (sR != null)
                    {
                        for (float i = 0; i < 20f; i++)
                        {
                            sR.color = new Color(sR.color.r, sR.color.g, sR.color.b, (dir = dir + 0.05f));
                            yield return new WaitForSeconds(0.05f);
                        }
                    }
                    else if (iM != null)
                    {
                        for (float i = 0; i < 20f; i++)
                        {
                            iM.color = new Color(iM.color.r, iM.color.g, iM.color.b, (dir = dir + 0.05f));
                            yield return new WaitForSeconds(0.05f);
                        }
                    }
                    yield return null;
                }
            if (sR)
            {
                sR.color = new Color(sR.color.r, sR.color.g, sR.color.b, 1f);
            }
            if(iM)
            {
                iM.color = new Color(iM.color.r, iM.color.g, iM.color.b, 1f);
            }
            yield break;
        }
        StartCoroutine(IeFlash());
    }
    /// <summary>
    /// Shows _text and fades it in and out _flashes times, 0.1 alpha per frame (about 10 frames
    /// each way), then hides it. The first rise starts from whatever alpha the text already has.
    /// </summary>
    public void DisplayConsoleText(string _text, int _flashes)
    {
        IEnumerator IEDisplayEnum()
        {
            GetComponentByTag("consoleText").gameObject.SetActive(true);
            ((TextMeshProUGUI)GetComponentByTag("consoleText")).text = _text;
            for (int z = 0; z < _flashes; z++)
            {
                // While not full
                while (((TextMeshProUGUI)GetComponentByTag("consoleText")).color.a < 1f)
                {
                    TextMeshProUGUI TXT = (TextMeshProUGUI)GetComponentByTag("consoleText");
                    TXT.color = TXT.color + new Color(0, 0, 0, 0.1f);
                    yield return null;
                }
                // While not empty
                while (((TextMeshProUGUI)GetComponentByTag("consoleText")).color.a > 0f)
                {
                    TextMeshProUGUI TXT = (TextMeshProUGUI)GetComponentByTag("consoleText");
                    TXT.color = TXT.color - new Color(0, 0, 0, 0.1f);
                    yield return null;
                }
            }
            GetComponentByTag("consoleText").gameObject.SetActive(false);
            yield break;
        }

        Debug.LogError("No assigned console text yet");

        StartCoroutine(IEDisplayEnum()); 
    }

    public void OptionsClicked()
    {
        // Cancels the walk from the same click and plays the options sound.
        UIButtonWasClicked();
        CastAudioClip(GetAudioClipByName("OptionsButtonClicked"), playerAgent.transform.position);
    }
    #endregion

    #region Audio Player and Getter
    /// <summary>
    /// Returns the first matching entry in the current language. A missing tag logs an error and
    /// returns the placeholder text instead of null.
    /// </summary>
    public string GetTextByTag(string _tag)
    {
        for (int i =0; i < allText.Length; i++)
        {
            if (allText[i].tag == _tag)
            {
                return allText[i].languages[gameData.chosenLanguage];
            }
        }

        // Didn't find it

        Debug.LogError("Error found: " + _tag + " not recognized");
        return "NULL";
    }

    /// <summary>
    /// Same lookup with an explicit language, but a miss returns null. String concatenation at the
    /// call sites then shows nothing where the text would be.
    /// </summary>
    string GetTextByTag(string _tag, int _language)
    {
        for (int i = 0; i < allText.Length; i++)
        {
            if (allText[i].tag == _tag)
            {
                return allText[i].languages[_language];
            }
        }
        Debug.LogError("Didn't find anything for tag: " + _tag + " on language: " + _language);
        return null;
    }

    /// <summary>
    /// Plays a clip at a world position from the pool and returns the source so callers can change
    /// its pitch. With _stackSounds false, the call plays nothing and returns null when any sound
    /// was cast less than 1/40 s earlier.
    /// </summary>
    public AudioSource CastAudioClip(AudioClip _clip,Vector3 _pos, bool _stackSounds = true)
    {
        AudioSource spawnedClip = null;
        IEnumerator CastSound()
        {
            if (spawnedClip.clip)
        {
            // The source is freed after one clip length, or at once with no clip. Since pitch can
            // be changed after the call, a lower pitch can cut the sound off.
            yield return new WaitForSeconds(spawnedClip.clip.length);
        }
            spawnedClip.gameObject.SetActive(false);
            activeAudioClips--;
        }

        // Stack sounds freely, or play a non-stacked sound only when 1/40th of a second has passed since the last one
        if (_stackSounds || (!_stackSounds && Time.realtimeSinceStartup - lastAudioCasted > (1f/ 40f)))
        {
            // The first inactive source in list order is reused.
            for (int i = 0; i < runTimeAudioPrefabs.Count; i++)
            {
                if (!runTimeAudioPrefabs[i].gameObject.activeSelf)
                {
                    spawnedClip = runTimeAudioPrefabs[i];
                    break;
                }
            }
            if (spawnedClip == null)
            {
                // When every source is busy, index 0 is cloned under pools[0] and kept in the
                // list. The clone's clip, pitch and volume are reset below.
                spawnedClip = Instantiate(runTimeAudioPrefabs[0].gameObject, pools[0]).GetComponent<AudioSource>();
                runTimeAudioPrefabs.Add(spawnedClip);
            }
            spawnedClip.transform.position = _pos;
            spawnedClip.gameObject.SetActive(true);
            // Counted here and released in CastSound.
            activeAudioClips++;
            spawnedClip.clip = _clip;
            // Pitch and volume are reset on each reuse, so a pitch change by an earlier caller
            // does not carry over.
            spawnedClip.pitch = 1;
            spawnedClip.volume = gameData.chosenVolume;

            spawnedClip.Play();
            StartCoroutine(CastSound());

        }


        // Updated even when the sound was skipped, so the 1/40 s gap counts from the last call,
        // not the last sound played.
        lastAudioCasted = Time.realtimeSinceStartup;
        return spawnedClip;
        
    }

    /// <summary>
    /// Returns null for an unknown name. CastAudioClip then plays a source with no clip and frees
    /// it at once.
    /// </summary>
    AudioClip GetAudioClipByName(string _nameOfClip)
    {
        for (int i = 0; i < allSounds.Length; i++)
        {
            if (_nameOfClip == allSounds[i].tag)
            {
                return allSounds[i].respectiveAudioClip;
            }
        }
        Debug.LogError("Did not recognize: " + _nameOfClip);
        return null;
    }

    public AudioClip CastStepSound(Vector3 _pos)
    {
        // If the collider isn't in the path, a curio is, the player didnt hit a valid step collider. These colliders are named "WaterSurface", "MetalSurface", "DirtSurface", and "StoneSurface" respectively
        RaycastHit2D[] hitAll = Physics2D.RaycastAll(_pos, Vector3.forward);
         // Only the first hit decides, since every case returns. An unknown tag on the first hit
         // logs and returns null even if a later hit would match.
         for (int i = 0; i < hitAll.Length; i++)
        {
            switch(hitAll[i].collider.gameObject.tag){
                case "MetalSurface":
                case "WoodenSurface":
                case "StoneSurface":
                case "DirtSurface":
                    return GetAudioClipByName(hitAll[i].collider.gameObject.tag);

                case "WaterSurface":
                    // Shallow water always plays the small ripple at the player.
                    GetComponentByTag("smallWaterRippleParticleSystem").transform.position = player.transform.position;
                    ((ParticleSystem)GetComponentByTag("smallWaterRippleParticleSystem")).Play();
                    return GetAudioClipByName(hitAll[i].collider.gameObject.tag);
                case "DeepWaterSurface":
                    // Deep water plays the larger ripple on half the steps.
                    if (UnityEngine.Random.value < 0.5f)
                        {
                            GetComponentByTag("waterRippleParticleSystem").transform.position = player.transform.position;
                            ((ParticleSystem)GetComponentByTag("waterRippleParticleSystem")).Play();
                        }
                        return GetAudioClipByName(hitAll[i].collider.gameObject.tag);
                    case "CurioObject":
                    // A curio underfoot counts as stone.
                    return GetAudioClipByName("StoneSurface");

                default:
                    Debug.LogError("Did not recognize: " + hitAll[i].collider.gameObject.tag);
                    return null;
            }

       
        }
         if (hitAll.Length == 0)
        {
            Debug.LogError("No step collider hits");
        }
        return null;
       



    }
    #endregion

    #region Optimize
    // Turn the tiles into miniture world bodys

    void ConvertTilesToInvisible(Transform _level)
    {
        // Sets every grandchild under the level's first child to VisibleInsideMask. Those sprites
        // then show only where the fog SpriteMask's sprite is opaque, which is the black circles
        // MakeHole paints; cleared pixels hide them. Every grandchild must have a SpriteRenderer.
        Transform topThird = _level.GetChild(0);
        for (int i = 0; i < topThird.childCount; i++)
        {
            for (int x = 0; x < topThird.GetChild(i).childCount; x++)
            {
                topThird.GetChild(i).GetChild(x).GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            }
        }

    }
    #endregion

    #region Language
    public void SetLanguage(int _language)
    {
        // Pairs of English and Japanese strings in order. Starting at _language and stepping by 2
        // gives translateableUI[k] the string at 2k + _language. Example: Japanese (1), element 3
        // gives index 7. The last two pairs are the player name (the same in both) and the chosen
        // salvor name.
        string[] textPairs = { "Tap Echo Graph","タップ・エコー・グラフ", "Screen Effects", "スクリーン効果","Volume","ボリューム","Your salvor will consume up to 4 servings per mission and buy the remainder.",
            "サルヴァーは1回のミッションで4人前まで消費し、残りを購入する。", "Drag the bar to change your cut amount.","バーをドラッグしてサルボーの給料を変更する。", "Mission Revenue Split",
            "ミッション収入配分", "Pay Out","ペイアウト", "Restart Demo","デモ再開","Thank you for playing the demo!","デモをプレーしてくれてありがとう！","What your Echo Graph detected:","エコー・グラフが検出したもの"
        ,gameData.playerChosenName,gameData.playerChosenName,gameData.salvorName[gameData.chosenSalvorName],gameData.salvorNameJP[gameData.chosenSalvorName]};
        // Stored before the texts are set, so later DisplayText and GetTextByTag calls use the new
        // language.
        gameData.chosenLanguage = _language;
            int iterate = _language;
            translateableUI[0].text = textPairs[iterate];
             iterate += 2;
            translateableUI[1].text = textPairs[iterate];
             iterate += 2;
            translateableUI[2].text = textPairs[iterate];
             iterate += 2;
            translateableUI[3].text = textPairs[iterate];
             iterate += 2;
            translateableUI[4].text = textPairs[iterate];
             iterate += 2;
            translateableUI[5].text = textPairs[iterate];
             iterate += 2;
            translateableUI[6].text = textPairs[iterate];
             iterate += 2;
            translateableUI[7].text = textPairs[iterate];
             iterate += 2;
            translateableUI[8].text = textPairs[iterate];
             iterate += 2;
            translateableUI[9].text = textPairs[iterate];
             iterate += 2;
            translateableUI[10].text = textPairs[iterate];
             iterate += 2;
            translateableUI[11].text = textPairs[iterate];

        // The chat is cleared so no lines in the old language remain.
        ClearTextBox();
    }
    #endregion

    #region Save/Load
    /// <summary>
    /// Adds play time since the last start or save, writes the public GameData fields as JSON, and
    /// restarts the timer so the next save adds only new time.
    /// </summary>
    public void SaveGame()
    {
        gameData.timePlayed += Time.realtimeSinceStartup - gameStartedTime;
        string saveData = JsonUtility.ToJson(gameData);
        File.WriteAllText(saveFilePath, saveData);
        DisplayConsoleText(GetTextByTag("Game Saved"), 3);
        Debug.Log("Save file written at: " + saveFilePath + " Data: " + gameData.ToString());
        gameStartedTime = Time.realtimeSinceStartup;
    }
    /// <summary>
    /// Replaces gameData with the file's contents, then puts the saved volume, name and language
    /// back into the UI. Returns false and leaves gameData as it was when no file exists.
    /// </summary>
    public bool LoadGame()
    {


        if (File.Exists(saveFilePath))
        {
            string saveData = File.ReadAllText(saveFilePath);
            gameData = JsonUtility.FromJson<GameData>(saveData);
        

            // Get back the heard volume
            ((Slider)GetComponentByTag("volumeSlider")).value = gameData.chosenVolume;
            SetVolume();

            // Refeed name
            nameChoices[2] = new string[] { gameData.playerChosenName };
            nameChoicesJapanese[2] = new string[] { gameData.playerChosenName };

            // Language
            if(gameData.chosenLanguage == 1)
            {
                SetLanguage(1);
                ((TMP_Dropdown)GetComponentByTag("languageDropDown")).value = 1;

            }
            return true;
        }
        else
        {
            Debug.Log("There is no save files to load!");
            return false;
        }
    }
    /// <summary>
    /// Removes the file and resets gameData to its field defaults. The UI keeps its current values
    /// until something rereads gameData.
    /// </summary>
    public void DeleteSaveFile()
    {
        if (File.Exists(saveFilePath))
        {
            File.Delete(saveFilePath);
            DisplayConsoleText(GetTextByTag("Save file deleted!"), 5);
            gameData = new GameData();

        }
        else
        {
            DisplayConsoleText(GetTextByTag("Nothing to delete!"), 3);
        }
    }
    #endregion

    #region FOW Functions
    /// <summary>
    /// Maps a world point to a texture pixel, with the mask centre as the texture centre (the
    /// sprite pivot is 0.5). Example: a 1000-pixel-wide texture at scale 1 covers 10 units; a point
    /// 2.5 units right of centre maps to 500 + 2.5 × 100 = 750.
    /// </summary>
    Vector2Int WorldToPixel(Vector2 position)
    {
        Vector2Int pixelCoords = Vector2Int.zero;
        float relativeX = position.x - GetComponentByTag("FOWSpriteMask").transform.position.x;
        float relativeY = position.y - GetComponentByTag("FOWSpriteMask").transform.position.y;

        pixelCoords.x = Mathf.RoundToInt((0.5f * pixelScale.x) + (relativeX * (pixelScale.x / worldScale.x)));
        pixelCoords.y = Mathf.RoundToInt((0.5f * pixelScale.y) + (relativeY * (pixelScale.y / worldScale.y)));
        return pixelCoords;
    }
    void MakeHole(Vector2 position, float holeRadius)
    {
        Vector2Int pixelCoords = WorldToPixel(position);
        // Example: a sight radius of 2 units at 100 pixels per unit gives 200 pixels.
        int holeRadiusPixels = Mathf.RoundToInt(holeRadius * pixelScale.x / worldScale.x);

        for (int i = 0; i < holeRadiusPixels; i++)
        {
            // Clamped to the last pixel, so a hole near the edge paints the border pixels again
            // instead of wrapping.
            int rowX1 = Mathf.Clamp(pixelCoords.x + i, 0, pixelScale.x - 1);
            int rowX2 = Mathf.Clamp(pixelCoords.x - i, 0, pixelScale.x - 1);
            // Each column offset i gets a half-height of sqrt(r² − i²), which traces a filled
            // circle. Example: r 200 and i 120 gives sqrt(40000 − 14400) = 160 pixels up and down.
            int pillarHeight = Mathf.RoundToInt(Mathf.Sqrt(holeRadiusPixels * holeRadiusPixels - i * i));

            for (int j = 0; j < pillarHeight; j++)
            {
                int pillarY1 = Mathf.Clamp(pixelCoords.y + j, 0, pixelScale.y - 1);
                int pillarY2 = Mathf.Clamp(pixelCoords.y - j, 0, pixelScale.y - 1);
                // All four mirrored quadrants are painted opaque black, which is what makes the
                // mask reveal tiles.
                fogOfWarTexture.SetPixel(rowX1, pillarY1, Color.black);
                fogOfWarTexture.SetPixel(rowX2, pillarY1, Color.black);
                fogOfWarTexture.SetPixel(rowX1, pillarY2, Color.black);
                fogOfWarTexture.SetPixel(rowX2, pillarY2, Color.black);
            }
        }
        // Uploads the whole texture each call; without it the new pixels would not reach the
        // sprite mask.
        fogOfWarTexture.Apply();

        CreateSprite();
    }

    /// <summary>
    /// Builds a new mask sprite from the whole texture at 100 pixels per unit, the same ratio
    /// InitiateFogParts uses for worldScale.
    /// </summary>
    void CreateSprite()
    {
        // The sprite built last time is destroyed, so the reveal loop does not pile up sprites.
        if (fogOfWarSprite)
        {
            Destroy(fogOfWarSprite);
        }
        fogOfWarSprite = Sprite.Create(
                fogOfWarTexture,
                new Rect(0f, 0f, fogOfWarTexture.width, fogOfWarTexture.height),
                Vector2.one * 0.5f,
                100f);
        ((SpriteMask)GetComponentByTag("FOWSpriteMask")).sprite = fogOfWarSprite;
    }


    /// <summary>
    /// Never ends by itself; InitiateFogParts stops it before starting a new one. Each pass
    /// repaints the current sight circle, so revealed ground stays revealed.
    /// </summary>
    IEnumerator CheckFogOfWar(float checkInterval)
    {
        while (true)
        {
            MakeHole(player.transform.position, startSightDistance * currentSightDistanceMulti);
            yield return new WaitForSeconds(checkInterval);
        }

    }
    /// <summary>
    /// Works out the scales, clears every pixel to transparent and restarts the reveal loop. The
    /// cleared pixels are uploaded by that loop's first MakeHole, which runs before StartCoroutine
    /// returns.
    /// </summary>
    void InitiateFogParts()
    {
        pixelScale.x = fogOfWarTexture.width;
        pixelScale.y = fogOfWarTexture.height;

        // Dividing by 100 matches the 100 pixels per unit used in CreateSprite.
        worldScale.x = (pixelScale.x / 100f) * GetComponentByTag("FOWSpriteMask").transform.localScale.x;
        worldScale.y = (pixelScale.y / 100f) * GetComponentByTag("FOWSpriteMask").transform.localScale.y;

        // Initiate texture
        
        for (int i = 0; i < pixelScale.x; i++)
        {
            for (int z = 0; z < pixelScale.y; z++)
            {
                fogOfWarTexture.SetPixel(i, z, Color.clear);
            }
        }

        if (fogOfWarCoroutine != null)
        {
            StopCoroutine(fogOfWarCoroutine);
        }
        fogOfWarCoroutine = StartCoroutine(CheckFogOfWar(0.15f));

        // Sized once from the sight radius at restart; CalculateSightRange does not resize it.
        GetComponentByTag("SecondaryFOW").transform.localScale = new Vector2(startSightDistance*currentSightDistanceMulti, startSightDistance*currentSightDistanceMulti);
    }

    void CalculateSightRange()
    {
            // Integer division gives steps: 0 to 3 equipment gives 1, 4 to 7 gives 2, 8 gives 3,
            // so the radius is 2, 4 or 6 units.
            currentSightDistanceMulti = (gameData.equipmentCount/4) +1;

    }
    #endregion
    
    #region Auto Pilot
    /// <summary>
    /// Turning it on starts a FindNearestCurio loop. Turning it off only clears the flag, and the
    /// loop ends when it next checks.
    /// </summary>
    void SetAutoPilot(bool _to)
    {
        autoPilot = _to;
        if (_to)
        {
            StartCoroutine(FindNearestCurio());
        }
    }
    void OnDrawGizmos()
    {
        

        // Uses screen-sized numbers directly as world coordinates for an editor gizmo.
        Gizmos.DrawWireSphere(new Vector2(Screen.width / 1.75f, Screen.height / 2), 0.25f);
    }
    /// <summary>
    /// Returns the first entry with the tag, or null after logging. Callers cast and use the result
    /// directly, so a missing tag fails at the call site.
    /// </summary>
    private Component GetComponentByTag(string _tag)
    {
        for (int i = 0; i < pluggableList.Count; i++)
        {
            if (pluggableList[i].tag == _tag)
            {
                return pluggableList[i].component;
            }
        }
        Debug.LogError("Couldn't find component with tag: " + _tag);
        return null;
    }
    /// <summary>
    /// While autopilot is on and the player is Free, picks the nearest reachable curio, waits 1 to
    /// 2 s, and walks there as a silent click. It skips the return pod and doors when no equipment
    /// is left, and heads for the pod when nothing else qualifies.
    /// </summary>
    IEnumerator FindNearestCurio()
    {
        while (autoPilot)
        {
            Collider2D closestPoint = null;
            if (currentAction == SalvorAction.Free)
            {
                // All objects on layer mask 64 within 999 units; shortestDistance starting at 999
                // drops any farther away.
                Collider2D[] cols = Physics2D.OverlapCircleAll(player.transform.position, 999f, layerMask: 64);
                float shortestDistance = 999f;
                NavMeshPath path = new NavMeshPath();
                for (int i = 0; i < cols.Length; i++)
                {
                    // Each curio's position is snapped to the nav mesh within 1 unit, because its
                    // own position may lie off the mesh.
                    NavMesh.SamplePosition(cols[i].transform.position, out NavMeshHit samplePosClosestCol, 1f, 1);
                    if (Vector2.Distance(cols[i].transform.position, player.transform.position) < shortestDistance && cols[i].name != "objReturnPod")
                    {
                            CurioScript cS = cols[i].GetComponent<CurioScript>();
                             if(cS.tagIdent != "door" || (cS.tagIdent == "door" && gameData.equipmentCount > 0))
                         {
                            // A curio counts only if a complete path exists, so unreachable items
                            // do not stall the autopilot.
                            if (NavMesh.CalculatePath( player.transform.position, samplePosClosestCol.position, 7,path) && path.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
                            {
                            Debug.Log("named::::: " + cols[i].name);
                            closestPoint = cols[i];
                            shortestDistance = Vector2.Distance(cols[i].transform.position, player.transform.position);
                            // continue skips the log line below for a curio that was accepted.
                            continue;
                            }
                         }
                    }
                  Debug.Log("jjj " + NavMesh.CalculatePath(player.transform.position, samplePosClosestCol.position, 7, path) + " then "+ path.status+ " name: " + cols[i].name);

                }
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
                // A click during the wait turned autopilot off, so the player's destination stands.
                if (!autoPilot)
                {
                    yield break;
                }
                if (closestPoint == null)
                {

                    Debug.Log("nothing left");
                    // The pod is looked up by object name, so it must be active and named exactly
                    // "objReturnPod".
                    MouseClick(GameObject.Find("objReturnPod").transform.position, false);
                    
                }
                else
                {
                MouseClick(closestPoint.transform.position, false);
                }
            }
            // Waits a frame so a Free player that is not walking does not spin the loop within one
            // frame.
            yield return null;
            closestPoint = null;
        }
    }
    #endregion

    #region Game Scenes

    IEnumerator StartUp()
    {
        // Holds the player for the fade; MarkBusy(0) at the end frees them.
        MarkBusy(6f);
        
        
            GetComponentByTag("audioSpectrumBeam").gameObject.SetActive(false);
        CanvasGroup focusedCanvasGroupPB = (CanvasGroup)GetComponentByTag("fadeIns");
        CanvasGroup focusedCanvasGroupDL = GetComponentByTag("fadeIns").transform.GetChild(0).GetComponent<CanvasGroup>();
        CanvasGroup focusedCanvasGroupHP = GetComponentByTag("fadeIns").transform.GetChild(1).GetComponent<CanvasGroup>();
        // The root group starts opaque and both children transparent; the children then fade in
        // one after the other.
        focusedCanvasGroupPB.alpha = 1;
        focusedCanvasGroupDL.alpha = 0;
        focusedCanvasGroupHP.alpha = 0;

        GetComponentByTag("fadeIns").gameObject.SetActive(true);


        // Start UP!! 
        yield return new WaitForSeconds(1f);

        // Fades the first child in over 100 frames, then sets alpha to exactly 1.
        for (int i = 0; i< 100; i++)
        {
            yield return null;
            focusedCanvasGroupDL.alpha = (i/100f);

        }
        focusedCanvasGroupDL.alpha = 1;

        // Ready to go!!
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i <= 100; i++)
        {
            yield return null;
            focusedCanvasGroupHP.alpha = (i/100f);

        }
        focusedCanvasGroupHP.alpha = 1;

        yield return new WaitForSeconds(1f);
        CastAudioClip(GetAudioClipByName("ClosePodSound"),player.transform.position);

        // Finish
        yield return new WaitForSeconds(2.5f);
        // The root and first child go invisible at once while the second child fades out over 101
        // frames.
        focusedCanvasGroupPB.alpha = 0;
        focusedCanvasGroupDL.alpha = 0;
        for (int i = 100; i >= 0; i--)
        {
            yield return null;
            focusedCanvasGroupHP.alpha = (i/100f);

        }
        // Deactivating the root also hides both children.
        focusedCanvasGroupPB.gameObject.SetActive(false);


        MarkBusy(0f);
        GetComponentByTag("audioSpectrumBeam").gameObject.SetActive(true);

        yield break;
    }

    
    IEnumerator GamePlayVictory()
    {
        // The spectrum beam stays hidden through the summary; StartUp turns it back on after a
        // restart.
        GetComponentByTag("audioSpectrumBeam").gameObject.SetActive(false);

        for (int i = 0; i < missionEndUIItems.Count; i++)
        {
            missionEndUIItems[i].gameObject.SetActive(false);
        }

        // Fade into black
        missionEndUIItems[0].gameObject.SetActive(true);
        Image endBGFadeImage = missionEndUIItems[1].GetComponent<Image>();
        // Raises the fade image's alpha by 0.02 for 50 frames, so from 0 it reaches 1.
        for (int i = 0; i < 50; i++)
        {
           yield return null;
            endBGFadeImage.color = new Color(endBGFadeImage.color.r, endBGFadeImage.color.g, endBGFadeImage.color.b, endBGFadeImage.color.a + 0.02f);
        }

        CastAudioClip(GetAudioClipByName("FloatingUpInPod"),player.transform.position);
        // Start Game Summary
        yield return new WaitForSeconds(4f);
        missionEndUIItems[1].gameObject.SetActive(true);
        missionEndUIItems[2].gameObject.SetActive(true);
        CastAudioClip(GetAudioClipByName("SpawnEndItem"), playerAgent.transform.position);
        yield return new WaitForSeconds(0.5f);

       

        missionEndUIItems[3].GetChild(0).GetComponent<TextMeshProUGUI>().text = "Cash : " + (gameData.salvorTreasureCount);
        // The second bar shows 0.4 less than the food bar. Example: food 6 gives 0.6 and 0.2. With
        // 4 or fewer food the value is 0 or below, and Image clamps it to 0.
        missionEndUIItems[3].GetChild(1).GetChild(2).GetComponent<Image>().fillAmount = ((gameData.foodCount / 10f) - 0.4f);
        missionEndUIItems[3].GetChild(1).GetChild(1).GetComponent<Image>().fillAmount = gameData.foodCount / 10f;
        missionEndUIItems[3].gameObject.SetActive(true);
        missionEndUIItems[4].GetChild(0).GetComponent<TextMeshProUGUI>().text = "Cash : " + (gameData.treasureCount);
        missionEndUIItems[4].gameObject.SetActive(true);
        CastAudioClip(GetAudioClipByName("SpawnEndItem"), playerAgent.transform.position);
        yield return new WaitForSeconds(0.5f);


        // Fills the split labels from the slider's current value before the panel is shown.
        UpdatePercentCut();
        missionEndUIItems[5].GetChild(5).GetChild(1).GetComponent<TextMeshProUGUI>().text = currentMissionTreasure.ToString();
        missionEndUIItems[5].gameObject.SetActive(true);
        CastAudioClip(GetAudioClipByName("SpawnEndItem"), playerAgent.transform.position);
        yield return new WaitForSeconds(0.5f);

        missionEndUIItems[6].gameObject.SetActive(true);
        CastAudioClip(GetAudioClipByName("SpawnEndItem"), playerAgent.transform.position);
        yield return new WaitForSeconds(0.5f);

        missionEndUIItems[7].gameObject.SetActive(true);
        missionEndUIItems[8].gameObject.SetActive(true);
        CastAudioClip(GetAudioClipByName("SpawnEndItem"), playerAgent.transform.position);

        yield break;
    }

    #endregion

    #region Classes
    /// <summary>
    /// One pluggableList entry: a component reached by a string tag.
    /// </summary>
    [System.Serializable]
    public class ComponentAndTag
    {
        public Component component;
        public string tag = "untagged";

    }

    /// <summary>
    /// Per-level data; only levelInfo.levelDepth of levels[0] is read in this class.
    /// </summary>
    [System.Serializable]
    public class LevelAndData
    {
        public LevelInfo levelInfo;
        public GameObject levelPrefab;

        [System.Serializable]
        public class LevelInfo
        {
            public Sprite levelImage;
            public HScene[] scenes;
            public bool finished;
            public Transform mapNode;
            public string descripter = "";
            /// <summary>
            /// Shown after the touch-down line in RestartGame.
            /// </summary>
            public string levelDepth = "30k";
        }

  

    }

    /// <summary>
    /// One translatable text: languages[0] is used for chosenLanguage 0 and languages[1] for
    /// Japanese.
    /// </summary>
    [System.Serializable]
    public class WordData
    {
        public TextMeshProUGUI attachedOutput;
        public string[] languages;
        public string tag = "untagged";
    }
    #endregion

    #region Game Data
    /// <summary>
    /// Saved by JsonUtility, which writes its public fields. The field initializers act as the
    /// new-game defaults that DeleteSaveFile returns to.
    /// </summary>
    [System.Serializable]
    public class GameData
    {
        /// <summary>
        /// 0 or 1, selecting the language index in every languages array and name list.
        /// </summary>
        public int chosenLanguage = 0;
        public float timePlayed;
        /// <summary>
        /// Row in nameChoices used for "[name]"; must be 0 to 3.
        /// </summary>
        public int calledNameLevel;
        public int trustLevel = 0;
        /// <summary>
        /// Replaces row 2 of both name lists on load and fills a pair in SetLanguage.
        /// </summary>
        public string playerChosenName = "Gregothol";

        public float chosenVolume = 0.5f;
        /// <summary>
        /// Index into both salvorName and salvorNameJP, which must stay the same length.
        /// </summary>
        public int chosenSalvorName = 0;
        public string[] salvorName = { "Salvor", "Crate" };
        public string[] salvorNameJP = { "サルボー", "木箱" };

        /// <summary>
        /// Raises carried load in CalculateWeight, sight range in CalculateSightRange, and is spent
        /// on doors.
        /// </summary>
        public int equipmentCount = 0;
        public int foodCount = 0;
        public int treasureCount = 0;
        /// <summary>
        /// Can go negative through CheckFoodEat, which counts as game over there.
        /// </summary>
        public int salvorTreasureCount = 0;
        /// <summary>
        /// Share of mission treasure paid to treasureCount; set from a slider, from 0 to 1 in the
        /// UpdatePercentCut example.
        /// </summary>
        public float yourPercentageCut = 0.5f;

        public int[] levelsDiscoveredOrFinished;
    }
    #endregion

    #region BroadCast Messaging
    /// <summary>
    /// Class used for serializing and using a method for sending audio from class to class
    /// </summary>
    [System.Serializable]
    public class TaggedSounds
    {
        /// <summary>
        /// Looked up by tag in GetAudioClipByName; footstep tags must match collider tags such as
        /// "MetalSurface".
        /// </summary>
        public AudioClip respectiveAudioClip;
        public string tag = "untagged";
    }

    #endregion

}
