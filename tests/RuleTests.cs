/*
 * Checks game rules by setting values on manager.gameData directly or by driving play with command
 * strings passed to Do, then asserting on game data, chat text, audio sources, the fog texture and
 * UI controls. Each test covers a rule's boundary, branch or error path, such as the item count
 * that still keeps speed, running out of food, a missing save file or an unrecognised echo tag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests : Play
{
    [Fact]
    public void TenItemsOrFewerKeepFullSpeed()
    {
        manager.gameData.equipmentCount = 5;
        manager.SetPlayerSpeedWithMulti(1f);
        // With multiplier 1 the speed stays 2 at 5 items and still at 10, so 10 is inside the
        // full-speed range.
        Assert.Equal(2f, manager.GetPlayerSpeed(), 3);
        manager.gameData.equipmentCount = 10;
        manager.SetPlayerSpeedWithMulti(1f);
        Assert.Equal(2f, manager.GetPlayerSpeed(), 3);
    }

    [Fact]
    public void DoorOpensOnlyWithEquipment()
    {
        CurioScript door = Curio("door");
        Reach("door");
        Do("yes", "wait 5");
        // Answering yes with no equipment leaves the door active and spawns a LockedDoor audio
        // source.
        Assert.True(door.gameObject.activeSelf);
        Assert.Contains(manager.runTimeAudioPrefabs, _source => _source.clip.name == "LockedDoor");
        Do("click 2 3", "wait 7", "yes", "wait 8");
        Assert.Equal(0.1f, Bar(0), 3);
        Do("click 5 3", "wait 7", "yes", "wait 8");
        // After the second pickup and yes, the door is gone, equipmentCount is back to 0 and
        // Bar(0) returns to 0.
        Assert.False(door.gameObject.activeSelf);
        Assert.Equal(0, manager.gameData.equipmentCount);
        Assert.Equal(0f, Bar(0));
    }

    [Fact]
    public void NoAnswerAndBusyClick()
    {
        Do("click 0 -1", "wait 1");
        At(-4f, 0f);
        Reach("treasure");
        Do("no", "wait 5");
        Assert.Contains("You</color>: No, leave it.", chat);
        Assert.Contains("Alright, we leave it be.", chat);
        Assert.True(Curio("treasure").gameObject.activeSelf);
        Do("click -1 1.5", "wait 4");
        // Split yields one more piece than there are matches, so a result of 2 means the line
        // appeared twice.
        Assert.Equal(2, chat.Split("Gold coins!").Length - 1);
    }

    [Fact]
    public void FoodEatenPerMission()
    {
        GameManager.GameData data = manager.gameData;
        data.foodCount = 6;
        manager.CheckFoodEat();
        // Six food becomes 2, so one call eats 4.
        Assert.Equal(2, data.foodCount);
        data.foodCount = 1;
        data.salvorTreasureCount = 5;
        manager.CheckFoodEat();
        Assert.Equal(0, data.foodCount);
        // With 1 food, food drops to 0 and salvorTreasureCount drops from 5 to 2, covering the
        // shortfall of 3.
        Assert.Equal(2, data.salvorTreasureCount);
        Assert.Contains("GAME OVER", Logged(manager.CheckFoodEat));
        // With no food left, the full 4 comes from treasure, 2 to -2, and GAME OVER is logged.
        Assert.Equal(-2, data.salvorTreasureCount);
    }

    [Fact]
    public void FogHoleAtTheEdgeDoesNotWrap()
    {
        Do("wait 13", "click 11.5 0", "wait 8.5", "click 11.5 5.5", "wait 3.5");
        Texture2D fog = manager.fogOfWarTexture;
        // The far corner stays black while row 0 and column 0 are all clear.
        Assert.Equal(Color.black, fog.GetPixel(239, 119));
        for (int i = 0; i < fog.height; i++)
        {
            Assert.Equal(Color.clear, fog.GetPixel(0, i));
        }
        for (int i = 0; i < fog.width; i++)
        {
            Assert.Equal(Color.clear, fog.GetPixel(i, 0));
        }
    }

    [Fact]
    public void SaveThenLoadAndNoFile()
    {
        // No save exists yet, so loading fails.
        Assert.False(manager.LoadGame());
        Do("delete", "wait 0.1");
        Assert.Contains("ConsoleText: Nothing to delete!", screen.ToString());
        manager.gameData.treasureCount = 7;
        Do("language 1", "volume 0.3", "save", "language 0", "volume 1");
        // Settings and treasure are changed after saving, so only a real load can restore 7, 0.3
        // and language 1.
        manager.gameData.treasureCount = 0;
        Assert.True(manager.LoadGame());
        Assert.Equal(7, manager.gameData.treasureCount);
        Assert.Equal(0.3f, host.Plugged<Slider>("volumeSlider").value, 3);
        Assert.Equal(1, host.Plugged<TMP_Dropdown>("languageDropDown").value);
        Assert.Equal("タップ・エコー・グラフ", manager.translateableUI[0].text);
    }

    [Fact]
    public void UnknownEchoTagIsLoggedAndTheConversationGoesOn()
    {
        CurioScript trash = Curio("trash");
        // The second conversation entry's first-language text is replaced by an unknown tag, yet
        // the trash must still be removed.
        trash.interactionText.chatConversation[1].initialSpeak.languages[0] = "No Such Echo";
        Assert.Contains("Did not recognize: No Such Echo", Logged(() =>
        {
            Reach("trash");
            Do("yes", "wait 10");
        }));
        Assert.False(trash.gameObject.activeSelf);
    }
}
