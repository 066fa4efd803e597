using Xunit;

public class LanguageTests : FrameLoopTest
{
    [Fact]
    public void ALanguageWithoutTextIsRefusedAndTheFallBackBringsEnglishBack() => InFreshPlayer(nameof(FallBack));

    internal void FallBack()
    {
        // This runs without a boot, since the language table works on its own.
        Assert.True(PoolPanicLanguage.SetLanguageData("en"));
        Assert.Equal("Online", PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuLobbyType_ONLINE));

        Assert.False(PoolPanicLanguage.SetLanguageData("de"));   // the table has no German
        PoolPanicLanguage.SetLanguageFromSystem();                // as the game falls back

        // After the refused German and the fallback, the text must still read in English.
        Assert.Equal("Online", PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuLobbyType_ONLINE));
    }
}
