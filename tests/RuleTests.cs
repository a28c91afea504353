/*
 * Rule and layout tests: the witch's card fan, mouse-following objects, pair selection, stealing,
 * ending turns with an empty deck, and the deck stack. Each is driven through Dealt or Load and
 * checked against positions, hands and phases.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static CardRank;
using static Play;

public class RuleTests
{
    private static Transform Child(string path, int index) => At(path).transform.GetChild(index);

    [Fact]
    public void WitchCardsFanWithATiltAndTheHandFollowsTheLast()
    {
        Dealt(Cards(Two), Cards(Three, Four, Five, Six, Seven));
        // Children are sorted by x because hierarchy order is not left-to-right order. The five
        // cards sit 1.5 apart, from -3 to 3.
        Transform[] cards = Enumerable.Range(0, 5).Select(i => Child("WitchTable/WitchCards", i)).OrderBy(t => t.localPosition.x).ToArray();
        Assert.Equal(new[] { -3f, -1.5f, 0f, 1.5f, 3f }, cards.Select(t => t.localPosition.x));
        for (int i = 0; i < 5; i++)
        {
            // Tilt runs 8, 4, 0, -4, -8 degrees from left to right. A z-axis rotation's quaternion
            // z is the sine of half the angle, hence tilt·π/360.
            float tilt = 8f - 4f * i;
            Assert.Equal(Math.Sin(tilt * Math.PI / 360), cards[i].localRotation.z, 4);
        }
        // Centre cards draw over the edges.
        Assert.Equal(0f, Child("WitchTable/WitchCards", 4).localPosition.x);
        // After 2 s the witch's hand rests at (3.2, -0.3), beside the right-most card at x 3.
        Host.Run(2f);
        Vector3 hand = At("WitchTable/WitchHand").transform.localPosition;
        Assert.Equal(3.2f, hand.x, 2);
        Assert.Equal(-0.3f, hand.y, 2);
    }

    [Fact]
    public void FollowMouseXStaysWithinItsBoundsInWorldAndUi()
    {
        Load("Game");
        GameObject ui = new GameObject("Pointer");
        ui.AddComponent<Image>();
        ui.transform.SetParent(At("Canvas").transform, false);
        FollowMouseX follower = ui.AddComponent<FollowMouseX>();
        // isUI is private, so it is set by reflection before the first Step runs the follower.
        typeof(FollowMouseX).GetField("isUI", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(follower, true);
        Input.mousePosition = new Vector3(1200, 100, 0);
        Host.Step();
        Assert.Equal(2.22f, At("Lantern").transform.position.x, 2);
        Assert.Equal(-2f, At("Lantern").transform.position.y);
        Assert.Equal(240f, ui.transform.localPosition.x, 2);
        // At 1920 both objects stop at their upper bounds, 6 world units and 500 canvas units; at
        // 1200 they lie inside them.
        Input.mousePosition = new Vector3(1920, 100, 0);
        Host.Step();
        Assert.Equal(6f, At("Lantern").transform.position.x);
        Assert.Equal(500f, ui.transform.localPosition.x);
    }

    [Fact]
    public void PairsMustBeTwoCardsOfOneRankAndCountOncePerRank()
    {
        GameManager gm = Dealt(Cards(Two, Three, Two, Two, Two), Cards(Four));
        // With the hand 2,3,2,2,2, indices 0 and 1 differ in rank and 0 with 0 is one card, so
        // neither call removes anything. Then 2 and 0 are both twos and leave 3,2,2.
        gm.PlayerSelectPair(0, 1);
        gm.PlayerSelectPair(0, 0);
        Assert.Equal(5, gm.playerHand.Count);
        gm.PlayerSelectPair(2, 0);
        Assert.Equal(new[] { "3", "2", "2" }, gm.playerHand.Select(c => c.ToString()));
        // The second pair of twos is discarded too, yet the count stays at 1 because pairs count
        // once per rank.
        gm.PlayerSelectPair(1, 2);
        Assert.Equal(1, gm.CollectedPairsCount);
        Assert.Equal("1 / 12", Text("Canvas/Progress/Pairs"));
    }

    [Fact]
    public void DifferentRanksAreBothDeselectedAndNoStealWhileAPairIsHeld()
    {
        GameManager gm = Dealt(Cards(Two, Three, Two), Cards(Four));
        Pointer("Canvas/PlayerHand/0");
        // A selected card rises 30 units. Picking a card of another rank drops both and hides the
        // second card's frame.
        Assert.Equal(30f, Child("Canvas/PlayerHand", 0).localPosition.y);
        Pointer("Canvas/PlayerHand/1");
        Assert.Equal(0f, Child("Canvas/PlayerHand", 0).localPosition.y);
        Assert.Equal(0f, Child("Canvas/PlayerHand", 1).localPosition.y);
        Assert.False(At("Canvas/PlayerHand/1/Frame").activeSelf);
        // While the hand still holds the pair of twos, neither the witch-card clicks nor the
        // direct steal call take a card.
        Pointer("Canvas/WitchHandPanel/0");
        Pointer("WitchTable/WitchCards/0");
        gm.PlayerStealSelectedCard(0);
        Assert.Equal(3, gm.playerHand.Count);
        Assert.Single(gm.aiHand);
    }

    [Fact]
    public void WithTheDeckEmptyEndTurnIsIgnoredAndAStealPassesToTheWitch()
    {
        GameManager gm = Dealt(Cards(Two, Two, Three), Cards());
        DiscardPair();
        EmptyDeck(gm);
        // With the deck empty, the click and the direct EndPlayerTurn call both leave the phase
        // unchanged.
        Pointer("Canvas/EndTurn");
        Assert.True(gm.IsDeckEmpty);
        Assert.Equal(GameManager.GamePhase.PlayerTurn, gm.CurrentPhase);
        Assert.False(At<Button>("Canvas/EndTurn").interactable);
        gm.EndPlayerTurn();
        Assert.False(gm.IsAIProcessing);
        gm.aiHand.AddRange(Cards(Four, Five));
        gm.OnHandsChanged();
        Host.Step();
        // Stealing one of the witch's two cards passes the turn to her. After 3.1 s she has taken
        // one back, leaving the player one card.
        Pointer("Canvas/WitchHandPanel/0");
        Assert.Equal(GameManager.GamePhase.AITurn, gm.CurrentPhase);
        Host.Run(3.1f);
        Assert.Single(gm.playerHand);
        Assert.Equal(GameManager.GamePhase.PlayerTurn, gm.CurrentPhase);
    }

    [Fact]
    public void DeckStackShowsAtMostFourAndOneFewerAfterADraw()
    {
        Load("Game");
        Host.Run(9.5f);
        DeckVisual deck = UnityEngine.Object.FindObjectOfType<DeckVisual>();
        Assert.Equal(4, VisibleDeckCards());
        // The stack shows four cards after the deal and fewer when the count is lower. A draw
        // calls back within 0.55 s and removes one.
        deck.SetCardCount(3);
        Assert.Equal(3, VisibleDeckCards());
        bool done = false;
        deck.DrawToPlayer(() => done = true);
        Host.Run(0.55f);
        Assert.True(done);
        Assert.Equal(2, VisibleDeckCards());
        Assert.Equal(2, deck.GetRemainingCards());
    }
}
