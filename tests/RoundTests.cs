/*
 * Round-end tests: each sets hands with Dealt, drains the deck, clicks Canvas/EndTurn, then checks
 * lives, phase, Info text, sounds and scene objects, using Host.Run to wait out the timed moves
 * into the next deal or the final screens.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static CardRank;
using static Play;

public class RoundTests
{
    [Fact]
    public void LoneSpadeQueenLosesALifeAndANewRoundIsDealt()
    {
        // The player holds only the queen and the witch nothing. Ending the turn costs one life, 3
        // to 2. After 11.5 s the next deal gives the player 6 cards and leaves 13 in the deck,
        // with lives untouched.
        GameManager gm = Dealt(Cards(Queen), Cards());
        EmptyDeck(gm);
        Pointer("Canvas/EndTurn");
        Assert.Equal(2, gm.Lives);
        Assert.Equal(GameManager.GamePhase.RoundEnd, gm.CurrentPhase);
        Assert.StartsWith("Вы проиграли!", Text("Canvas/Info"));
        Assert.True(At<AudioSource>("WitchLaugh").isPlaying);
        Host.Run(11.5f);
        Assert.Equal(GameManager.GamePhase.PlayerTurn, gm.CurrentPhase);
        Assert.Equal(6, gm.playerHand.Count);
        Assert.Equal(13, gm.GetDeckCount());
        Assert.Equal(2, gm.Lives);
    }

    [Fact]
    public void WitchLeftWithTheSpadeQueenLosesAndRanksAreKept()
    {
        // Discarding the twos empties the player's hand while the witch keeps the queen. That wins
        // the round but not the game, and the next deal keeps 3 lives and the 1 collected pair.
        GameManager gm = Dealt(Cards(Two, Two), Cards(Queen));
        EmptyDeck(gm);
        DiscardPair();
        Assert.Equal(GameManager.GamePhase.WaitingForEndTurn, gm.CurrentPhase);
        Pointer("Canvas/EndTurn");
        Assert.True(gm.IsGameOver);
        Assert.False(gm.IsFinalVictory);
        Assert.StartsWith("Раунд выигран!", Text("Canvas/Info"));
        Assert.True(At<AudioSource>("WitchLoseSong").isPlaying);
        Host.Run(11.5f);
        Assert.Equal(GameManager.GamePhase.PlayerTurn, gm.CurrentPhase);
        Assert.Equal(3, gm.Lives);
        Assert.Equal(1, gm.CollectedPairsCount);
    }

    [Fact]
    public void LastLifeLostShowsTheScreamerAndRestartStartsAgain()
    {
        // With lives set to 1, Dealt restarts the session, so one loss goes straight to
        // FinalGameOver. The flame is out by 1.1 s and the screamer up by 4.1 s, but the restart
        // panel responds only 0.4 s later. Restarting restores lives to that maxLives of 1.
        GameManager gm = Dealt(Cards(Queen), Cards(), 1);
        EmptyDeck(gm);
        Pointer("Canvas/EndTurn");
        Assert.Equal(GameManager.GamePhase.FinalGameOver, gm.CurrentPhase);
        Host.Run(1.1f);
        Assert.False(At("CandleFlame").activeSelf);
        Host.Run(3f);
        Assert.False(At("Witch").activeSelf);
        Assert.True(At("Canvas/Screamer").activeSelf);
        Assert.False(At("Canvas/RestartPanel").activeSelf);
        Host.Run(0.4f);
        Pointer("Canvas/RestartPanel");
        Assert.False(At("Canvas/RestartPanel").activeSelf);
        Assert.False(At("Canvas/Screamer").activeSelf);
        Assert.True(new[] { "Witch", "WitchTable/WitchHand", "CandleFlame", "BackgroundMusic" }.All(path => At(path).activeSelf));
        Assert.Equal(1, gm.Lives);
        Host.Run(9.5f);
        Assert.Equal(GameManager.GamePhase.PlayerTurn, gm.CurrentPhase);
        Assert.Equal(6, gm.playerHand.Count);
    }

    [Fact]
    public void TwelveRanksAndAWonRoundIsTheFinalVictory()
    {
        CardRank[] ranks = { Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, King, Tuz };
        // Twenty-four cards, two of each rank but queen. Twelve discards fill the 12 / 12 counter
        // without ending the game, which ends only on EndTurn.
        GameManager gm = Dealt(Cards(ranks.SelectMany(r => new[] { r, r }).ToArray()), Cards(Queen));
        EmptyDeck(gm);
        for (int i = 0; i < 12; i++)
        {
            DiscardPair();
        }
        Assert.Equal("12 / 12", Text("Canvas/Progress/Pairs"));
        Assert.False(gm.IsGameOver);
        Pointer("Canvas/EndTurn");
        Assert.True(gm.IsFinalVictory);
        Assert.Equal(GameManager.GamePhase.FinalGameOver, gm.CurrentPhase);
        Host.Run(4.1f);
        Assert.False(At("Witch").activeSelf);
        Assert.False(At("WitchTable/WitchHand").activeSelf);
        Assert.True(At("Canvas/ExitButton").activeSelf);
    }

    [Fact]
    public void ProgressShowsPairsAndTheLivesSliderGlides()
    {
        GameManager gm = Dealt(Cards(Two, Two, Queen), Cards());
        Assert.Equal(3f, At<Slider>("Canvas/Progress/Lives").value);
        DiscardPair();
        Assert.Equal("1 / 12", Text("Canvas/Progress/Pairs"));
        EmptyDeck(gm);
        Pointer("Canvas/EndTurn");
        Assert.Equal(2, gm.Lives);
        // The slider glides: 0.3 s after the loss it sits strictly between 3 and 2, and by 0.6 s
        // it has reached 2.
        Host.Run(0.3f);
        Assert.InRange(At<Slider>("Canvas/Progress/Lives").value, 2.1f, 2.9f);
        Host.Run(0.3f);
        Assert.Equal(2f, At<Slider>("Canvas/Progress/Lives").value);
    }
}
