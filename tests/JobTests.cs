/*
 * Plays the game through the host's text commands and checks what the scene shows afterwards, one
 * feature per test. xUnit builds a new instance for every test, so each one runs on the fresh host
 * and save folder that Play's constructor sets up. Do feeds commands such as "wait 13", "click x
 * y" or "yes" in order, and the assertions read back chat text, images, stat bars, plugged
 * components and the host's screen writer.
 */
using System.IO;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One short test for each job the game sets out to do, played as the player plays it.
/// </summary>
public class JobTests : Play
{
    /// <summary>
    /// Checks the opening state: the landing line, bar 2 at 0.4, a black fog pixel at (80, 60)
    /// beside a clear one at (200, 60), every curio undiscovered, and the player busy until the
    /// 13-second wait ends.
    /// </summary>
    [Fact]
    public void StartMission()
    {
        Assert.Contains("touched down, depth 30k", chat);
        Assert.Equal(0.4f, Bar(2), 3);
        Assert.Equal(Color.black, manager.fogOfWarTexture.GetPixel(80, 60));
        Assert.Equal(Color.clear, manager.fogOfWarTexture.GetPixel(200, 60));
        Assert.All(host.curios, _curio => Assert.Same(_curio.undiscoveredSprite, _curio.displaySprite.sprite));
        Assert.Equal("Idle Search", echoImage);
        Assert.Equal(SpriteMaskInteraction.VisibleInsideMask, manager.currentLevel.GetChild(0).GetChild(2).GetChild(3).GetComponent<SpriteRenderer>().maskInteraction);
        Assert.True(busy);
        Do("wait 13");
        Assert.False(busy);
        Assert.False(host.Plugged<CanvasGroup>("fadeIns").gameObject.activeSelf);
    }

    /// <summary>
    /// The diver is still at (-4, 0) a second after the first click and again after a repeat click,
    /// and only reaches (-3, -1) one second later; the click on (2, 3) puts the lock-on sprite
    /// exactly there.
    /// </summary>
    [Fact]
    public void ClickToMoveAndLockOn()
    {
        Do("wait 13", "click -3 -1", "options", "wait 1");
        Assert.True(host.Plugged<ParticleSystem>("clickMovementParticleSystem").isPlaying);
        At(-4f, 0f);
        Do("click -3 -1", "wait 0.2");
        At(-4f, 0f);
        Do("wait 1");
        At(-3f, -1f);
        Do("click 2 3");
        Assert.True(host.Plugged<SpriteRenderer>("lockOnSprite").gameObject.activeSelf);
        Assert.Equal(new Vector3(2f, 3f), host.Plugged<SpriteRenderer>("lockOnSprite").transform.position);
    }

    /// <summary>
    /// Against a dry-ground speed of 2, wading gives 1.6 and deep water 0.8, which is still below
    /// 0.8 one second in; the three-argument Assert.Equal rounds both floats to three decimals.
    /// </summary>
    [Fact]
    public void WadingAndSwimming()
    {
        Do("wait 13", "click 7 -1.5", "wait 8");
        Assert.Equal(1.6f, manager.GetPlayerSpeed(), 3);
        Do("click 7 -3.5", "wait 1");
        Assert.Equal("Deep Swimming", echoImage);
        Assert.True(manager.GetPlayerSpeed() < 0.8f);
        Do("wait 3");
        Assert.Equal(0.8f, manager.GetPlayerSpeed(), 3);
        Do("click 4 -1", "wait 8");
        Assert.Equal("Idle Search", echoImage);
        Assert.Equal(2f, manager.GetPlayerSpeed(), 3);
    }

    [Fact]
    public void RadarAndIdentify()
    {
        // The first click near the food shows its unidentified sprite and starts the radar; the
        // click at (-2, -2.1) identifies it and posts its description.
        CurioScript food = Curio("food");
        Do("wait 13", "click -2 -1.4", "wait 3");
        Assert.Same(food.unidentifiedSprite, food.displaySprite.sprite);
        Assert.True(host.Plugged<ParticleSystem>("radarParticleSystem").isPlaying);
        Do("click -2 -2.1", "wait 5");
        Assert.Same(food.identifiedSprite, food.displaySprite.sprite);
        Assert.Contains("A sealed ration crate.", chat);
    }

    [Fact]
    public void CurioConversation()
    {
        // Reach's 10-second wait is enough for the typing notice, her question and the yes/no
        // buttons; "yes" posts the reply and hides the buttons.
        Reach("treasure");
        Assert.Contains("chat: She is typing...", screen.ToString());
        Assert.Contains("Her</color>: Gold coins! Take them?", chat);
        Assert.True(host.Plugged<Transform>("yesAndNoButtons").gameObject.activeSelf);
        Do("yes", "wait 2.5");
        Assert.Contains("You</color>: Yes, do it.", chat);
        Assert.False(host.Plugged<Transform>("yesAndNoButtons").gameObject.activeSelf);
    }

    [Fact]
    public void TalkPointHoldsTheDiverAndNamesHim()
    {
        // Once reached, the talk point hides itself and keeps the player busy until the release
        // line, about four seconds later.
        Do("wait 13", "click -5 3.5", "wait 5");
        Assert.Contains("Dispatch, do you read me?", chat);
        Assert.False(Curio("talk").gameObject.activeSelf);
        Assert.True(busy);
        Do("wait 4");
        Assert.Contains("You can move again, Dispatch.", chat);
        Assert.False(busy);
    }

    [Fact]
    public void CollectCurio()
    {
        Reach("treasure");
        Do("yes", "wait 7");
        Assert.False(Curio("treasure").gameObject.activeSelf);
        Assert.Equal(0.1f, Bar(1), 3);
    }

    [Fact]
    public void WeightSlowsTheDiver()
    {
        // equipmentCount is set straight on the game data: 13 items give 0.76 of the base speed 2,
        // that is 1.52, and 30 items bring the speed to 0 within two seconds.
        manager.gameData.equipmentCount = 13;
        Do("wait 13", "click 4 0", "wait 1");
        Assert.Equal(2f * 0.76f, manager.GetPlayerSpeed(), 3);
        manager.gameData.equipmentCount = 30;
        Do("wait 2");
        Assert.Equal(0f, manager.GetPlayerSpeed());
    }

    [Fact]
    public void MissionEndAndRevenueSplit()
    {
        // End-screen labels are checked by their order in the screen text; "cut 0.3" gives 30% to
        // the player and the remaining 70% to the salvor.
        Reach("return");
        Do("yes", "wait 10");
        string shown = screen.ToString();
        Assert.True(shown.IndexOf("Title: Mission") < shown.IndexOf("SalvorCash: Cash : 0"));
        Assert.True(shown.IndexOf("YourCash: Cash : 0") < shown.IndexOf("TreasureFound: 0"));
        Assert.True(shown.IndexOf("YourPercent: 50%") < shown.IndexOf("PayOut: Pay Out"));
        Assert.Equal(0.4f, manager.missionEndUIItems[3].GetChild(1).GetChild(1).GetComponent<Image>().fillAmount, 3);
        Do("cut 0.3");
        Assert.Contains("YourPercent: 30%\nSalvorPercent: 70%", screen.ToString());
    }

    [Fact]
    public void PayOutAndRestart()
    {
        // Takes the treasure, returns to (-8, 0), accepts the return and pays out with "cut 1",
        // the whole share to the player, so the salvor gets none; "restart" must leave only the
        // landing line and bring the treasure back.
        Reach("treasure");
        Do("yes", "wait 8", "click -8 0", "wait 9", "yes", "wait 10", "cut 1", "pay", "wait 6");
        Assert.Equal(1, manager.gameData.treasureCount);
        Assert.Equal(0, manager.gameData.salvorTreasureCount);
        Assert.Equal(0f, Bar(1));
        Assert.Contains("ThankYou: Thank you for playing the demo!", screen.ToString());
        Assert.True(host.Plugged<Image>("btnRestart").gameObject.activeInHierarchy);
        Do("restart");
        Assert.Equal("<align=left><color=#ffc565>Your salvor has touched down, depth 30k</color></align>\n\n", chat);
        Assert.True(Curio("treasure").gameObject.activeSelf);
    }

    [Fact]
    public void EchoGraph()
    {
        // "echo" posts its line at once but shows the panel only between 1 and 1.6 seconds later;
        // "Rusted Hull" stays through 20 seconds and "close" restores "Idle Search" within 1.1.
        Reach("trash");
        Do("yes", "wait 4");
        Assert.Equal("Rusted Hull", echoImage);
        Do("echo", "wait 1");
        Assert.Contains("You take an echograph of the situation...", chat);
        GameObject panel = host.Plugged<Image>("echoGraphDisplayImage").transform.parent.parent.gameObject;
        Assert.False(panel.activeSelf);
        Do("wait 0.6");
        Assert.True(panel.activeSelf);
        Do("wait 20");
        Assert.Equal("Rusted Hull", echoImage);
        Do("close", "wait 1.1");
        Assert.Equal("Idle Search", echoImage);
    }

    [Fact]
    public void FootstepsSoundsAndVolume()
    {
        Do("wait 13", "click -6 -3", "wait 3");
        Assert.Contains(manager.runTimeAudioPrefabs, _source => _source.clip.name == "StoneSurface");
        Assert.Equal("DirtSurface", manager.CastStepSound(new Vector3(0f, 0f)).name);
        Assert.True(manager.pools[0].childCount > 1);
        Assert.All(manager.runTimeAudioPrefabs, _source => Assert.False(_source.gameObject.activeSelf));
        // Every pooled source is inactive here, so this count must be unchanged after the options
        // click, played at volume 0.3, and after a cast that returns null: neither adds a child to
        // pools[0].
        int sources = manager.pools[0].childCount;
        Do("volume 0.3", "options");
        Assert.Contains(manager.runTimeAudioPrefabs, _source => _source.clip.name == "OptionsButtonClicked" && _source.volume == 0.3f);
        Assert.Null(manager.CastAudioClip(manager.allSounds[0].respectiveAudioClip, diver, false));
        Assert.Equal(sources, manager.pools[0].childCount);
        Assert.False(manager.CastAudioClip(manager.CastStepSound(Curio("talk").transform.position), diver).gameObject.activeSelf);
        Do("click 5.5 -2.5", "wait 8");
        Assert.True(host.Plugged<ParticleSystem>("smallWaterRippleParticleSystem").isPlaying);
    }

    [Fact]
    public void Autopilot()
    {
        // Left idle, the diver is still at (-4, 0) at 29 seconds, is more than 0.5 away at speed
        // 1.5 after 3.5 more, reaches (-2, -2.5) 3 seconds later, and still obeys a click back.
        Do("wait 29");
        At(-4f, 0f);
        Do("wait 3.5");
        Assert.True(Vector2.Distance(diver, new Vector2(-4f, 0f)) > 0.5f);
        Assert.Equal(1.5f, manager.GetPlayerSpeed(), 3);
        Do("wait 3");
        At(-2f, -2.5f);
        Do("click -4 0", "wait 4");
        At(-4f, 0f);
    }

    [Fact]
    public void FogOfWar()
    {
        manager.gameData.equipmentCount = 3;
        Reach("equipment");
        Do("yes", "wait 7");
        Assert.Equal(Color.black, manager.fogOfWarTexture.GetPixel(140, 60));
        // Within 0.2 seconds the mask gets a new sprite over the same fog texture and the old
        // sprite is destroyed, which the stub's bool operator reports as false.
        Sprite mask = host.Plugged<SpriteMask>("FOWSpriteMask").sprite;
        Do("wait 0.2");
        Assert.NotSame(mask, host.Plugged<SpriteMask>("FOWSpriteMask").sprite);
        Assert.False((bool)mask);
        Assert.Same(manager.fogOfWarTexture, host.Plugged<SpriteMask>("FOWSpriteMask").sprite.texture);
    }

    [Fact]
    public void Language()
    {
        // Language 1 retranslates UI labels 0 and 11, empties the chat, and later chat lines
        // arrive in that language.
        Do("language 1");
        Assert.Equal("タップ・エコー・グラフ", manager.translateableUI[0].text);
        Assert.Equal("サルボー", manager.translateableUI[11].text);
        Assert.Equal("", chat);
        Do("wait 13", "click -5 3.5", "wait 5");
        Assert.Contains("派遣、聞こえる？", chat);
    }

    [Fact]
    public void SaveAndDelete()
    {
        // The file lands in Play's per-test folder; "delete" must remove it and reset
        // treasureCount, set to 3 beforehand, to 0.
        string saveFile = Path.Combine(Application.persistentDataPath, "SaveData.json");
        Do("wait 13", "start", "wait 10", "save");
        Assert.Equal(10.02f, JsonDocument.Parse(File.ReadAllText(saveFile)).RootElement.GetProperty("timePlayed").GetSingle(), 3);
        Assert.Contains("ConsoleText: Game Saved", screen.ToString());
        manager.gameData.treasureCount = 3;
        Do("wait 3", "delete");
        Assert.False(File.Exists(saveFile));
        Assert.Equal(0, manager.gameData.treasureCount);
        Assert.Contains("ConsoleText: Save file deleted!", screen.ToString());
    }

    [Fact]
    public void CameraFollowsTheDiver()
    {
        Do("wait 13");
        Assert.Equal(new Vector3(-3f, 0f, -5f), manager.transform.position);
        Do("click 8 0", "wait 8");
        Assert.True(manager.transform.position.x > 0f);
        Assert.Equal(-5f, manager.transform.position.z);
    }

    [Fact]
    public void SpectrumBeam()
    {
        // The spectrum is filled before the first frame: 0.001 in bin 100 and 0.01 in bin 80 must
        // put beam points 1 and 2 at y 50 and -70, and point 3 at 0.
        AudioListener.spectrum = new float[256];
        AudioListener.spectrum[100] = 0.001f;
        AudioListener.spectrum[80] = 0.01f;
        Do("wait 0.1");
        LineRenderer beam = host.Plugged<LineRenderer>("audioSpectrumBeam");
        Assert.Equal(50f, beam.GetPosition(1).y, 3);
        Assert.Equal(-70f, beam.GetPosition(2).y, 3);
        Assert.Equal(0f, beam.GetPosition(3).y);
    }

    [Fact]
    public void PlayTimeText()
    {
        // 3661.0625 seconds is 1 hour, 1 minute and 1.0625 seconds, so the text reads 01:01:01
        // with the 62.5 milliseconds shown as 062.
        Assert.Equal("01:01:01.<size=15>062</size>", GameManager.ConvertSecondsToTimeSpan(3661.0625f));
    }

    [Fact]
    public void ClosestCurio()
    {
        Assert.Equal("objFood", manager.GetClosestCurio().name);
        Do("wait 13", "click 2 1", "wait 5");
        Assert.Equal("objEquipment", manager.GetClosestCurio().name);
    }
}
