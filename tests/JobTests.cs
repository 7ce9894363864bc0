using UnityEngine;
using Xunit;

/// <summary>
/// One short test a job of shared/JOBS.md, played as the player plays it.
/// </summary>
public class JobTests : Play
{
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
}
