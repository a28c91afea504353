/*
 * Drives the Game scene through the Play helpers and Host's clock, and checks both GameManager
 * state and the objects on screen. Each test loads or deals a table, sends pointer events to
 * objects found by path, and then runs simulated seconds so that timed steps finish before it
 * asserts. Dealt takes the player's hand first and the witch's second, as the steal checks show.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static CardRank;
using static Play;

public class GameTests
{
    /// <summary>
    /// Reads a player card by its child index in the hand, so it follows the sibling order after
    /// any reordering.
    /// </summary>
    private static Transform PlayerCard(int index) => At("Canvas/PlayerHand").transform.GetChild(index);

    [Fact]
    public void TutorialFadesThenShowsThePanelUntilStart()
    {
        Load("Game");
        Host.Run(1f);
        // At one second the overlay alpha is between 0.4 and 0.6, so the fade is about halfway,
        // and the panel is still hidden.
        Assert.InRange(At<Image>("Canvas/Tutorial/Overlay").color.a, 0.4f, 0.6f);
        Assert.False(At("Canvas/Tutorial/Panel").activeSelf);
        Host.Run(1.1f);
        Assert.False(At("Canvas/Tutorial/Overlay").activeSelf);
        Assert.True(At("Canvas/Tutorial/Panel").activeSelf);
        Pointer("Canvas/Tutorial/Panel/Start");
        Assert.False(At("Canvas/Tutorial/Panel").activeSelf);
    }

    [Fact]
    public void DealGivesSixCardsEachFromADeckOfTwentyFive()
    {
        Load("Game");
        GameManager gm = Object.FindObjectOfType<GameManager>();
        Assert.Equal(25, gm.GetDeckCount());
        Assert.True(At<AudioSource>("Shuffle").isPlaying);
        Host.Run(0.2f);
        Assert.Equal(4, VisibleDeckCards());
        Host.Run(9.3f);
        // The deck starts at 25; after 9.5 simulated seconds twelve cards have been dealt, six to
        // each side, which leaves 13.
        Assert.Equal(13, gm.GetDeckCount());
        Assert.Equal("13", Text("Canvas/DeckCount"));
        Assert.Equal(6, gm.playerHand.Count);
        Assert.Equal(6, At("Canvas/PlayerHand").transform.childCount);
        Assert.Equal(gm.aiHand.Count, At("Canvas/WitchHandPanel").transform.childCount);
        // The witch's pairs are already discarded after the deal, so her panel's child count
        // equals her hand but need not be six.
        Assert.False(gm.HasPairInHand(gm.aiHand));
        Assert.Equal(GameManager.GamePhase.PlayerTurn, gm.CurrentPhase);
        Assert.NotEqual("Раздача карт...", Text("Canvas/Info"));
        Assert.False(At<AudioSource>("Shuffle").isPlaying);
    }

    [Fact]
    public void HoverLiftsAndAPairOfOneRankIsDiscarded()
    {
        GameManager gm = Dealt(Cards(Three, Two, Two), Cards(Four));
        Pointer("Canvas/PlayerHand/1", "enter");
        // The entered card is read at index 2, the last child, lifted to y 30; exiting through
        // that path drops it back to 0.
        Assert.Equal(30f, PlayerCard(2).localPosition.y);
        Pointer("Canvas/PlayerHand/2", "exit");
        Assert.Equal(0f, PlayerCard(2).localPosition.y);
        // Indices 1 and 2 hold the two Twos: clicking the first selects it and shows its Frame,
        // and clicking the second completes the pair.
        Pointer("Canvas/PlayerHand/1");
        Assert.True(At("Canvas/PlayerHand/1/Frame").activeSelf);
        Pointer("Canvas/PlayerHand/2");
        Host.Run(0.2f);
        // At 0.2 s the discarded card has shrunk below half size; by 0.4 s only the Three remains.
        Assert.True(PlayerCard(1).localScale.x < 0.5f);
        Host.Run(0.2f);
        Assert.Equal(new[] { "3" }, gm.playerHand.Select(c => c.ToString()));
        Assert.Equal(1, At("Canvas/PlayerHand").transform.childCount);
        Assert.Equal(1, gm.CollectedPairsCount);
        Assert.True(At<AudioSource>("PairSound").isPlaying);
    }

    [Fact]
    public void StealTakesTheWitchCardFromThePanelOrTheTable()
    {
        GameManager gm = Dealt(Cards(Two, Three), Cards(Four, Five));
        Pointer("Canvas/WitchHandPanel/1");
        Assert.Equal(new[] { "2", "3", "5" }, gm.playerHand.Select(c => c.ToString()));
        Assert.Equal(new[] { "4" }, gm.aiHand.Select(c => c.ToString()));

        gm = Dealt(Cards(Two, Three), Cards(Four, Five, Six));
        GameObject card = At("WitchTable/WitchCards/2");
        Pointer("WitchTable/WitchCards/2", "enter");
        // A table card lifts by 0.3 local units, against 30 for a card in the canvas hand.
        Assert.Equal(0.3f, card.transform.localPosition.y, 4);
        Pointer("WitchTable/WitchCards/2");
        Assert.Equal(3, gm.playerHand.Count);
        Assert.Equal(2, gm.aiHand.Count);
    }

    [Fact]
    public void WitchAnswersAStealByTakingAFlashedCard()
    {
        GameManager gm = Dealt(Cards(Two, Three), Cards(Four, Five, Six));
        Pointer("Canvas/WitchHandPanel/0");
        Host.Run(0.35f);
        // 0.35 s after the steal exactly one player card is tinted with no green; 2.1 s later the
        // witch has taken a card, so the player goes from 3 to 2 and the witch from 2 to 3.
        Assert.Equal(1, Enumerable.Range(0, 3).Count(i => PlayerCard(i).GetComponent<Image>().color.g == 0));
        Assert.Equal(3, gm.playerHand.Count);
        Host.Run(2.1f);
        Assert.Equal(2, gm.playerHand.Count);
        Assert.Equal(3, gm.aiHand.Count);
        Assert.Equal(GameManager.GamePhase.WaitingForEndTurn, gm.CurrentPhase);
        Assert.True(At<Button>("Canvas/EndTurn").interactable);
    }

    [Fact]
    public void EndTurnDrawsOneCardEachAndTheLastToWhoPairedLast()
    {
        GameManager gm = Dealt(Cards(Two, Three), Cards(Four, Five, Six));
        Pointer("Canvas/WitchHandPanel/0");
        Host.Run(2.5f);
        Pointer("Canvas/EndTurn");
        Assert.False(At<Button>("Canvas/EndTurn").interactable);
        Host.Run(1.2f);
        Assert.Equal(3, gm.playerHand.Count);
        // Each side draws one card: the player goes from 2 to 3, and the witch from 3 to 4, or to
        // 2 when her card pairs and both leave; the deck goes from 13 to 11.
        Assert.Contains(gm.aiHand.Count, new[] { 2, 4 });
        Assert.Equal(11, gm.GetDeckCount());
        Assert.Equal("11", Text("Canvas/DeckCount"));

        gm = Dealt(Cards(Two, Two, Three), Cards(Four));
        DiscardPair();
        while (gm.GetDeckCount() > 1) gm.DrawCard();
        Pointer("Canvas/EndTurn");
        Host.Run(1f);
        Assert.Equal(2, gm.playerHand.Count);
        Assert.Equal(0, gm.GetDeckCount());
        Assert.True(gm.IsDeckEmpty);
    }
}
