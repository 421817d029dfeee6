using Xunit;

public class LevelModeTests
{
    // LevelController keeps the level's modes here and Engine asks them while the round runs.
    [Fact]
    public void AModeAddedTwiceIsHeldOnceAndOthersAreNot()
    {
        var info = new LevelModeInfo();
        info.AddType(LevelModeType.SprawlJam);
        info.AddType(LevelModeType.SprawlJam);
        Assert.True(info.HasType(LevelModeType.SprawlJam));
        Assert.False(info.HasType(LevelModeType.Weeks));
        Assert.Equal("LevelMode: SprawlJam ; ", info.ToString());
    }
}
