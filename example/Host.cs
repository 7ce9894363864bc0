// The host: does the part of the Unity engine and its scene that the scripts rely on. It builds the
// scene's objects with their inspector values (blank placeholder sprites and clips), runs the frames,
// forwards the player's clicks and button presses to the GameManager and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using NavMeshPlus.Components;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static GameManager;

/// <summary>
/// Builds a small scene in code, wires a GameManager to it, then runs it frame by frame from text
/// commands and writes to a TextWriter what changed on screen. The constructor clears PlayerLoop,
/// creates the ground circles, the diver with a NavMeshAgent, seven curios with their
/// conversations, and the HUD and end-screen objects. It then fills the manager's public lists and
/// two private fields, bakes the navmesh, starts the scene and runs one frame. Execute turns one
/// command into a manager call or an input change, then runs frames. Frame and PrintStatus compare
/// against shownChat, shownTexts and shownCurios, so each frame prints only what differs from the
/// frame before. The building helpers register every text and curio they make in texts and curios,
/// which is what the printing reads.
/// </summary>
public class Host
{
    /// <summary>
    /// Seconds per simulated frame, so "wait 1.5" runs 1.5 / 0.02 = 75 frames.
    /// </summary>
    const float frameTime = 0.02f;
    public readonly GameManager manager;
    public readonly GameObject diver;
    public readonly List<CurioScript> curios = new List<CurioScript>();
    /// <summary>
    /// Last printed state of each curio: its sprite name, or "gone" when inactive.
    /// </summary>
    readonly Dictionary<CurioScript, string> shownCurios = new Dictionary<CurioScript, string>();
    readonly GameObject echoPanel;
    /// <summary>
    /// Stored into the manager's private inputClick field by Serialized; the click command presses
    /// it.
    /// </summary>
    readonly InputAction inputClick = new InputAction();
    readonly List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
    readonly Dictionary<TextMeshProUGUI, string> shownTexts = new Dictionary<TextMeshProUGUI, string>();
    /// <summary>
    /// Chat lines printed after the previous frame, with tags stripped and blank lines dropped; the
    /// list is replaced every frame.
    /// </summary>
    List<string> shownChat = new List<string>();
    readonly TextWriter screen;

    public Host(TextWriter _screen)
    {
        screen = _screen;
        // Done before any object is built, so the scene starts from an empty object list, a zero
        // clock and a seed of 0.
        PlayerLoop.Clear();

        // The level: ground with surface tags, shallow water with deep water inside it
        Ground("Ground", "DirtSurface", 0f, 0f, 14f);
        Ground("StonePatch", "StoneSurface", -6f, -3f, 1.5f);
        // DeepWater (radius 1.2) lies inside ShallowWater (radius 2.5) around the same centre. It
        // is created later, and AreaMaskAt keeps the last matching area, so the inner circle reads
        // as area 4 (mask 16) and the outer ring as area 3 (mask 8).
        Ground("ShallowWater", "WaterSurface", 7f, -3.5f, 2.5f).AddComponent<NavMeshModifier>().area = 3;
        Ground("DeepWater", "DeepWaterSurface", 7f, -3.5f, 1.2f).AddComponent<NavMeshModifier>().area = 4;
        Transform level = Node("Level").transform;
        Transform topThird = Node("TopThird", level).transform;
        for (int i = 0; i < 3; i++)
        {
            Transform row = Node("Row" + i, topThird).transform;
            for (int x = 0; x < 4; x++)
            {
                Add<SpriteRenderer>("Tile", row);
            }
        }

        // At 2 units a second the diver covers 0.04 units per 0.02-second frame.
        diver = Node("Diver", null, -4f, 0f);
        diver.tag = "Player";
        NavMeshAgent agent = diver.AddComponent<NavMeshAgent>();
        agent.speed = 2f;
        agent.stoppingDistance = 0.1f;

        // Made before the curios because the trash curio's yes branch names its tag in an "event"
        // entry and points at it as its hScene; the same object is listed again in allHScenes.
        HScene rustedHull = Scene("Rusted Hull");
        Transform interactables = Node("Interactables").transform;
        // Each curio gets a name, tagIdent, position, an identify line in English and Japanese,
        // and an interaction cartridge built by Question.
        Curio(interactables, "objTreasure", "treasure", -1f, 1.5f, "A glint of gold under the silt.", "沈泥の下に金の輝き。",
            Question("Gold coins! Take them?", "金貨だ！持っていく？", Entry(Words("curio END"))));
        Curio(interactables, "objFood", "food", -2f, -2.5f, "A sealed ration crate.", "密封された食料箱。",
            Question("Rations, still good. Take them?", "まだ食べられる食料だ。持っていく？", Entry(Words("curio END"))));
        Curio(interactables, "objEquipment", "equipment", 2f, 3f, "A sturdy pry bar.", "頑丈なバール。",
            Question("A pry bar. Take it along?", "バールだ。持っていく？", Entry(Words("curio END"))));
        // This yes branch has two entries, the event that shows the Rusted Hull scene and then
        // curio END; the other curios have only the END entry.
        Curio(interactables, "objTrash", "trash", 3f, -2.5f, "A heap of scrap metal.", "くず鉄の山。",
            Question("Just scrap. Clear it away?", "ただのくず鉄。片付ける？", Entry(Words("event", rustedHull.tag, "錆びた船体")), Entry(Words("curio END")))).hScene = rustedHull;
        Curio(interactables, "objDoor", "door", 5f, 3f, "A sealed hatch.", "封印されたハッチ。",
            Question("Pry the hatch open with your gear?", "道具でハッチをこじ開ける？", Entry(Words("door END"))));
        Curio(interactables, "objReturnPod", "return", -8f, 0f, "The return pod.", "帰還ポッド。",
            Question("Head back up to the surface?", "水面に戻る？", Entry(Words("curio END"))));
        // Null identify texts leave identifyText null; the cartridge is a plain sequence with no
        // yes/no question, and every entry keeps the default calledByYesClick of true.
        CurioScript talkPoint = Curio(interactables, "objTalkPoint", "talk", -5f, 3.5f, null, null, Cartridge(
            Entry(Words("her", "[name], do you read me? Hold still while I check the readings.", "[name]、聞こえる？計測する間じっとしていて。")),
            Entry(Words("startWait")),
            Entry(Words("her", "Readings are clear. You can move again, [name].", "計測完了。もう動いていいよ、[name]。")),
            Entry(Words("stopWait"))));
        // Replaces the "CurioObject" tag that Curio set, and doubles the default 0.3 radius.
        talkPoint.tag = "TalkPoint";
        talkPoint.circleCollider.radius = 0.6f;

        // The interface
        Transform hud = Node("HUD").transform;
        // PrintStatus appends "yes/no" to the status line while this object is activeSelf.
        GameObject yesAndNoButtons = Node("YesAndNoButtons", hud);
        // Kept in a field so that the close command can hide it directly.
        echoPanel = Node("EchoPanel", hud);
        Image echoFrame = Add<Image>("EchoFrame", echoPanel.transform);
        Image echoImage = Add<Image>("EchoImage", echoFrame.transform);
        echoPanel.SetActive(false);
        // Inactive texts are skipped by Frame and dropped from shownTexts, so this prints again in
        // full once it becomes active.
        TextMeshProUGUI consoleText = Text(Node("ConsoleText", hud));
        consoleText.gameObject.SetActive(false);
        CanvasGroup fadeIns = Add<CanvasGroup>("FadeIns", hud);
        Add<CanvasGroup>("DiveLog", fadeIns.transform);
        Add<CanvasGroup>("HeadsUp", fadeIns.transform);
        SpriteRenderer lockOn = Add<SpriteRenderer>("LockOn");
        lockOn.gameObject.SetActive(false);
        LineRenderer beam = Add<LineRenderer>("AudioSpectrumBeam");
        beam.positionCount = 11;
        SpriteMask fogMask = Add<SpriteMask>("FOWSpriteMask");
        fogMask.transform.localScale = new Vector3(10f, 10f, 1f);
        Transform audioPool = Node("AudioPool").transform;
        AudioSource firstSource = Add<AudioSource>("AudioSource", audioPool);
        firstSource.gameObject.SetActive(false);

        Transform endScreen = Node("EndScreen").transform;
        List<RectTransform> endItems = new List<RectTransform>();
        // Later code reaches these ten items by index in this order: 1 Fade, 3 SalvorShare, 4
        // YourShare, 5 Split (its Slider serves the cut command), and 9 ThankYou, which holds the
        // restart button.
        foreach (string itemName in new[] { "Blackout", "Fade", "Title", "SalvorShare", "YourShare", "Split", "PayOut", "FoodNote", "CutNote", "ThankYou" })
        {
            GameObject item = new GameObject(itemName);
            endItems.Add(item.AddComponent<RectTransform>());
            item.transform.parent = endScreen;
            item.SetActive(false);
        }
        endItems[1].gameObject.AddComponent<Image>().color = Color.clear;
        Text(Node("SalvorCash", endItems[3]));
        Transform foodBars = Node("FoodBars", endItems[3]).transform;
        Add<Image>("FoodBack", foodBars);
        Add<Image>("FoodLeft", foodBars);
        Add<Image>("FoodSpare", foodBars);
        Text(Node("YourCash", endItems[4]));
        // The split slider starts at the midpoint.
        endItems[5].gameObject.AddComponent<Slider>().value = 0.5f;
        Node("Background", endItems[5]);
        Node("Fill", endItems[5]);
        Node("Handle", endItems[5]);
        Text(Node("YourPercent", endItems[5]));
        Text(Node("SalvorPercent", endItems[5]));
        Transform missionTreasure = Node("MissionTreasure", endItems[5]).transform;
        Add<Image>("TreasureIcon", missionTreasure);
        Text(Node("TreasureFound", missionTreasure));
        // Parented under ThankYou, which starts inactive, so the button is hidden until that item
        // is shown.
        Image btnRestart = Add<Image>("btnRestart", endItems[9]);

        GameObject managerObject = new GameObject("GameManager");
        // The camera on this object turns the click command's world point into
        // Input.mousePosition.
        managerObject.transform.position = new Vector3(-3f, 0f, -5f);
        managerObject.AddComponent<Camera>();
        manager = managerObject.AddComponent<GameManager>();
        manager.levels = new[] { new LevelAndData { levelInfo = new LevelAndData.LevelInfo() } };
        // Each entry's tag repeats its English text; the languages follow in order, English then
        // Japanese.
        manager.allText = new[]
        {
            Words("Your salvor has touched down, depth ", "Your salvor has touched down, depth ", "サルボーが着底した。深度 "),
            Words("She is typing...", "She is typing...", "彼女はタイプしている..."),
            Words("You are typing...", "You are typing...", "タイピング..."),
            Words("You take an echograph of the situation...", "You take an echograph of the situation...", "状況のエコーグラフを撮る..."),
            Words("Game Saved", "Game Saved", "ゲームを保存した"),
            Words("Save file deleted!", "Save file deleted!", "セーブデータを削除した！"),
            Words("Nothing to delete!", "Nothing to delete!", "削除するものがない！")
        };
        List<TaggedSounds> sounds = new List<TaggedSounds>();
        // Each clip is named after its tag; the last six tags match the surface tags given to the
        // ground objects.
        foreach (string clipName in new[] { "ExitWater", "EnterIntoWater", "RadarDetect", "Deep Thud", "HerTypingSound", "YNTypingSounds",
            "HerSendMessageSound", "LockedDoor", "GainEquipment", "GainTreasure", "GainFood", "FindTrash", "ConfirmWalkPoint", "PayOutMissionSound",
            "SpawnEndItem", "TapEchoGraph", "OptionsButtonClicked", "FloatingUpInPod", "ClosePodSound",
            "MetalSurface", "WoodenSurface", "StoneSurface", "DirtSurface", "WaterSurface", "DeepWaterSurface" })
        {
            sounds.Add(new TaggedSounds { tag = clipName, respectiveAudioClip = Clip(clipName) });
        }
        manager.allSounds = sounds.ToArray();
        manager.allHScenes = new[] { Scene("Idle Search"), Scene("Deep Swimming"), rustedHull };
        // The first three are bars starting empty and the last three are icons starting full;
        // PrintStatus reports bars 0 to 2.
        manager.mechanicStatBars = new Image[6];
        string[] barNames = { "EquipmentBar", "TreasureBar", "FoodBar", "EquipmentIcon", "TreasureIcon", "FoodIcon" };
        for (int i = 0; i < 6; i++)
        {
            manager.mechanicStatBars[i] = Add<Image>(barNames[i], hud);
            manager.mechanicStatBars[i].fillAmount = i < 3 ? 0f : 1f;
        }
        // Plugged looks entries up by exact tag, including case, as with "FOWSpriteMask".
        manager.pluggableList = new List<ComponentAndTag>();
        Plug("volumeSlider", Add<Slider>("VolumeSlider", hud));
        Plug("languageDropDown", Add<TMP_Dropdown>("LanguageDropDown", hud));
        Plug("chatText", Add<TextMeshProUGUI>("ChatText", hud));
        Plug("consoleText", consoleText);
        Plug("yesAndNoButtons", yesAndNoButtons.transform);
        Plug("echoGraphDisplayImage", echoImage);
        Plug("activeImageComponent", Add<Image>("ActiveImage", hud));
        Plug("fadeIns", fadeIns);
        Plug("lockOnSprite", lockOn);
        Plug("audioSpectrumBeam", beam);
        Plug("radarParticleSystem", Add<ParticleSystem>("RadarParticles"));
        Plug("clickMovementParticleSystem", Add<ParticleSystem>("ClickParticles"));
        Plug("smallWaterRippleParticleSystem", Add<ParticleSystem>("SmallRipples"));
        Plug("waterRippleParticleSystem", Add<ParticleSystem>("Ripples"));
        Plug("navMeshSurface", Add<NavMeshSurface>("NavMesh"));
        Plug("interactablesTransform", interactables);
        Plug("FOWSpriteMask", fogMask);
        Plug("SecondaryFOW", Add<SpriteRenderer>("SecondaryFOW"));
        Plug("btnRestart", btnRestart);
        manager.pools = new[] { audioPool, interactables };
        manager.runTimeAudioPrefabs.Add(firstSource);
        manager.missionEndUIItems = endItems;
        // All made through Text, so Frame prints each of them when it is visible and its text
        // changes.
        manager.translateableUI = new[]
        {
            Text(Node("EchoButton", hud), "Tap Echo Graph"), Text(Node("ScreenEffects", hud), "Screen Effects"), Text(Node("VolumeLabel", hud), "Volume"),
            Text(endItems[7].gameObject, "Your salvor will consume up to 4 servings per mission and buy the remainder."),
            Text(endItems[8].gameObject, "Drag the bar to change your cut amount."), Text(endItems[2].gameObject, "Mission Revenue Split"),
            Text(endItems[6].gameObject, "Pay Out"), Text(btnRestart.gameObject, "Restart Demo"), Text(endItems[9].gameObject, "Thank you for playing the demo!"),
            Text(Node("EchoCaption", echoPanel.transform), "What your Echo Graph detected:"), Text(Node("PlayerName", hud), "Gregothol"), Text(Node("SalvorName", hud), "Salvor")
        };
        manager.gameData = new GameData();
        manager.currentLevel = level;
        manager.fogOfWarTexture = new Texture2D(240, 120);
        // The names must match the manager's private instance fields; otherwise GetField returns
        // null and SetValue throws NullReferenceException.
        Serialized("activeAndInactiveImage", new[] { Blank("Busy"), Blank("Ready") });
        Serialized("inputClick", inputClick);

        // The navmesh is baked once, as the editor does
        Plugged<NavMeshSurface>("navMeshSurface").BuildNavMesh();

        // Printed once, before any frame runs, so that click coordinates can be chosen.
        foreach (CurioScript cS in curios)
        {
            screen.WriteLine("curio " + cS.name + ": " + cS.tagIdent + " at " + Point(cS.transform.position));
        }
        // Runs only after every list and field is filled, so Awake and OnEnable see the whole
        // scene. The first Frame then prints the initial texts, while the curios are only
        // recorded, because shownCurios is still empty.
        PlayerLoop.StartScene();
        Frame();
        PrintStatus();
    }

    /// <summary>
    /// One player command; every command but wait is followed by one frame.
    /// </summary>
    public void Execute(string _line)
    {
        // Extra spaces are ignored, and a blank line does nothing, not even a frame.
        string[] words = _line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        // A missing second word throws IndexOutOfRangeException and text that is not a number
        // throws FormatException; both reach the usage message below.
        float Number() => float.Parse(words[1], CultureInfo.InvariantCulture);
        try
        {
            switch (words[0])
            {
                case "click":
                    // The position is set before Press, and the frame at the end of Execute is
                    // where Update can see both.
                    Input.mousePosition = manager.GetComponent<Camera>().WorldToScreenPoint(new Vector3(Number(), float.Parse(words[2], CultureInfo.InvariantCulture)));
                    inputClick.Press();
                    break;
                case "yes":
                    // Yes sends 1 and no sends 0.
                    manager.ChatReply(1);
                    break;
                case "no":
                    manager.ChatReply(0);
                    break;
                case "echo":
                    manager.TapEchoGraph();
                    break;
                case "close":
                    // Only hides the panel; the manager is not told.
                    echoPanel.SetActive(false);
                    break;
                case "pay":
                    manager.PayOutMission();
                    break;
                case "restart":
                    manager.RestartGame();
                    break;
                case "options":
                    manager.OptionsClicked();
                    break;
                case "start":
                    manager.ClickStartButton();
                    break;
                case "save":
                    manager.SaveGame();
                    break;
                case "load":
                    manager.LoadGame();
                    break;
                case "delete":
                    manager.DeleteSaveFile();
                    break;
                case "volume":
                    // The slider is moved first, then SetVolume is called; the same order is used
                    // for cut and language below.
                    Plugged<Slider>("volumeSlider").value = Number();
                    manager.SetVolume();
                    break;
                case "cut":
                    manager.missionEndUIItems[5].GetComponent<Slider>().value = Number();
                    manager.UpdatePercentCut();
                    break;
                case "language":
                    // The cast truncates, so "language 1.7" selects index 1.
                    Plugged<TMP_Dropdown>("languageDropDown").value = (int)Number();
                    manager.SetLanguage((int)Number());
                    break;
                case "wait":
                    // Any value below 0.01 seconds runs no frame. Status is printed once at the
                    // end, and the extra frame below is skipped.
                    for (int i = Mathf.RoundToInt(Number() / frameTime); i > 0; i--)
                    {
                        Frame();
                    }
                    PrintStatus();
                    return;
                default:
                    // No frame is run for an unknown command.
                    screen.WriteLine("unknown command: " + words[0]);
                    return;
            }
        }
        catch (Exception _exception) when (_exception is FormatException || _exception is IndexOutOfRangeException)
        {
            screen.WriteLine("usage: click X Y, yes, no, echo, close, pay, restart, options, start, save, load, delete, volume V, cut V, language N, wait S");
            return;
        }
        // Every command except wait and unknown ones gets exactly one frame, then a status line.
        Frame();
        PrintStatus();
    }

    public T Plugged<T>(string _tag) where T : Component
    {
        // Takes the first entry with the tag; a component of another type throws
        // InvalidCastException.
        return (T)manager.pluggableList.Find(_plug => _plug.tag == _tag).component;
    }

    void Frame()
    {
        // Runs first, so everything printed below reflects the state after this frame.
        PlayerLoop.Frame(frameTime);

        // What appeared in the chat since the last frame
        List<string> chat = new List<string>();
        foreach (string chatLine in Plugged<TextMeshProUGUI>("chatText").text.Split('\n'))
        {
            string shownLine = Shown(chatLine);
            if (shownLine != "")
            {
                chat.Add(shownLine);
            }
        }
        // Counts the lines at the start of both lists that are still the same.
        int same = 0;
        while (same < chat.Count && same < shownChat.Count && chat[same] == shownChat[same])
        {
            same++;
        }
        // More than a typing notice went: the chat was cleared
        if (same < shownChat.Count - 1)
        {
            screen.WriteLine("chat cleared");
            same = 0;
        }
        for (int i = same; i < chat.Count; i++)
        {
            screen.WriteLine("chat: " + chat[i]);
        }
        shownChat = chat;

        // The other texts that are visible and changed
        foreach (TextMeshProUGUI text in texts)
        {
            if (!text.gameObject.activeInHierarchy)
            {
                shownTexts.Remove(text);
            }
            else if (text.text != "" && (!shownTexts.TryGetValue(text, out string shown) || shown != text.text))
            {
                shownTexts[text] = text.text;
                screen.WriteLine(text.name + ": " + Shown(text.text));
            }
        }

        // The curios revealed, identified, gone or back since the last frame
        foreach (CurioScript cS in curios)
        {
            // A sprite name is a curio name plus "undiscovered", "unidentified" or "identified",
            // from Curio. A curio without a sprite gives null.
            string state = cS.gameObject.activeInHierarchy ? cS.displaySprite.sprite?.name : "gone";
            // Nothing prints the first time a curio is seen; its state is only recorded.
            if (shownCurios.TryGetValue(cS, out string shown) && shown != state)
            {
                screen.WriteLine(cS.name + ": " + state);
            }
            shownCurios[cS] = state;
        }
    }

    void PrintStatus()
    {
        Image[] bars = manager.mechanicStatBars;
        // Fills print with one decimal, and a missing sprite prints an empty name.
        string status = string.Format(CultureInfo.InvariantCulture, "diver {0} | equipment {1:0.0} treasure {2:0.0} food {3:0.0} | echo: {4} | {5}",
            Point(diver.transform.position), bars[0].fillAmount, bars[1].fillAmount, bars[2].fillAmount,
            Plugged<Image>("echoGraphDisplayImage").sprite?.name, Plugged<Image>("activeImageComponent").sprite?.name);
        screen.WriteLine(Plugged<Transform>("yesAndNoButtons").gameObject.activeSelf ? status + " | yes/no" : status);
    }

    static string Shown(string _richText)
    {
        // Removes anything between angle brackets, then trims: "<b>Hi</b> " becomes "Hi".
        return Regex.Replace(_richText, "<[^>]*>", "").Trim();
    }

    static string Point(Vector3 _position)
    {
        // Adding 0.0 turns a negative zero into positive zero, so -0.001 rounds and prints as
        // "0.00" rather than "-0.00".
        return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00})", Math.Round(_position.x, 2) + 0.0, Math.Round(_position.y, 2) + 0.0);
    }

    #region Scene building
    static GameObject Node(string _name, Transform _parent = null, float _x = 0f, float _y = 0f)
    {
        GameObject obj = new GameObject(_name);
        obj.transform.parent = _parent;
        obj.transform.position = new Vector3(_x, _y);
        return obj;
    }

    static T Add<T>(string _name, Transform _parent = null) where T : Component, new()
    {
        return Node(_name, _parent).AddComponent<T>();
    }

    // A text the screen shows when it is visible and changes
    TextMeshProUGUI Text(GameObject _obj, string _text = "")
    {
        TextMeshProUGUI text = _obj.AddComponent<TextMeshProUGUI>();
        text.text = _text;
        texts.Add(text);
        return text;
    }

    /// <summary>
    /// The tag names the surface for sound lookup. The collider radius also gives BuildNavMesh the
    /// extent of a modifier's area.
    /// </summary>
    static GameObject Ground(string _name, string _surfaceTag, float _x, float _y, float _radius)
    {
        GameObject obj = Node(_name, null, _x, _y);
        obj.tag = _surfaceTag;
        obj.AddComponent<CircleCollider2D>().radius = _radius;
        return obj;
    }

    CurioScript Curio(Transform _parent, string _name, string _tagIdent, float _x, float _y, string _identify, string _identifyJapanese, TextCartridge _interaction)
    {
        GameObject obj = Node(_name, _parent, _x, _y);
        obj.tag = "CurioObject";
        // Layer 6 and the "CurioObject" tag are set before the components are added.
        obj.layer = 6;
        CurioScript cS = obj.AddComponent<CurioScript>();
        cS.tagIdent = _tagIdent;
        cS.circleCollider = obj.AddComponent<CircleCollider2D>();
        cS.circleCollider.radius = 0.3f;
        cS.displaySprite = obj.AddComponent<SpriteRenderer>();
        // The three blank sprites carry the names that Frame prints as the curio's state; the
        // interaction sound is a clip named after the object.
        cS.undiscoveredSprite = Blank(_name + " undiscovered");
        cS.unidentifiedSprite = Blank(_name + " unidentified");
        cS.identifiedSprite = Blank(_name + " identified");
        cS.identifyText = _identify == null ? null : Cartridge(Entry(Words("her", _identify, _identifyJapanese)));
        cS.interactionText = _interaction;
        cS.interactionSound = Clip(_name);
        curios.Add(cS);
        return cS;
    }

    // A yes/no question: the yes branch follows it, and the no branch ends the conversation
    static TextCartridge Question(string _question, string _questionJapanese, params CallAndResponse[] _yesBranch)
    {
        List<CallAndResponse> entries = new List<CallAndResponse>
        {
            Entry(Words("her", _question, _questionJapanese), true, Words("you", "Yes, do it.", "うん、やって。"), Words("you", "No, leave it.", "いや、やめておこう。"))
        };
        entries.AddRange(_yesBranch);
        entries.Add(Entry(Words("her", "Alright, we leave it be.", "わかった、そのままにしておこう。"), false));
        return Cartridge(entries.ToArray());
    }

    static TextCartridge Cartridge(params CallAndResponse[] _entries)
    {
        return new TextCartridge { chatConversation = _entries };
    }

    static CallAndResponse Entry(WordData _speak, bool _calledByYesClick = true, WordData _yes = null, WordData _no = null)
    {
        // Missing replies become a WordData tagged "you" with no language texts.
        return new CallAndResponse { initialSpeak = _speak, youRespondYes = _yes ?? Words("you"), youRespondNo = _no ?? Words("you"), calledByYesClick = _calledByYesClick };
    }

    static WordData Words(string _tag, params string[] _languages)
    {
        return new WordData { tag = _tag, languages = _languages };
    }

    static HScene Scene(string _tag)
    {
        // Each scene has a blank image named after its tag and no hints.
        return new HScene { tag = _tag, hSceneImage = Blank(_tag), howToGetHint = new string[0] };
    }

    static Sprite Blank(string _name)
    {
        // A 1x1 texture with a centre pivot at 100 pixels per unit; only the sprite's name shows
        // up in the output.
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.one * 0.5f, 100f);
        sprite.name = _name;
        return sprite;
    }

    static AudioClip Clip(string _name)
    {
        // 22050 samples at 44100 Hz make a half-second mono clip.
        return AudioClip.Create(_name, 22050, 1, 44100, false);
    }

    void Plug(string _tag, Component _component)
    {
        // Adding a tag twice keeps the first entry visible to Plugged.
        manager.pluggableList.Add(new ComponentAndTag { tag = _tag, component = _component });
    }

    // The private serialized fields, set the way the engine's scene loader sets them
    void Serialized(string _field, object _value)
    {
        typeof(GameManager).GetField(_field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, _value);
    }
    #endregion
}
