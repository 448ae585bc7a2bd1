using Xunit;

public class StartupTests
{
    [Fact]
    public void StartBringsInTheMenusOverTheMenuEnvironment()
    {
        Scene scene = TestScene.Start();
        string screen = scene.Screen();
        Assert.Contains("[TitlePanel]", screen);
        Assert.Contains("[MultiplayerPanel]", screen);
        Assert.Contains("[AvatarPanel]", screen);
        Assert.NotNull(((SteamPlatform)Platform.Current).Network);
        Assert.Equal(1, scene.engine.environment.PlayerCount);
        TestScene.NoExceptions();
    }
}
