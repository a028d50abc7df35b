using Xunit;

public class TitleTests : StartTest
{
    [Fact]
    public void TitleStartsWithIntroVoiceOverAndMenu()
    {
        Boot();
        Type("wait 9");

        Assert.True(Logged("Video play title.mp4"));
        Assert.True(Logged("[audio] introClip"));
        Assert.Contains("MenuOptions/Play/Label: Play", Program.Screen());
    }
}
