using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the scenes that example/ builds as a player would: frames, pointer input, and hands set
/// between frames where the shuffle gets in the way.
/// </summary>
public static class Play
{
    public static void Load(string scene)
    {
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Host.Step(2);
    }

    // The Game scene after the first deal, with the given hands in place of the dealt ones.
    public static GameManager Dealt(Card[] player, Card[] witch, int lives = 3)
    {
        Load("Game");
        GameManager gm = Object.FindObjectOfType<GameManager>();
        if (lives != gm.maxLives)
        {
            gm.maxLives = lives;
            gm.StartNewSession();
        }
        Host.Run(9.5f);
        Assert.Equal(GameManager.GamePhase.PlayerTurn, gm.CurrentPhase);
        gm.playerHand.Clear();
        gm.playerHand.AddRange(player);
        gm.aiHand.Clear();
        gm.aiHand.AddRange(witch);
        gm.OnHandsChanged();
        Host.Step();
        return gm;
    }

    public static Card[] Cards(params CardRank[] ranks) => ranks.Select(r => new Card(r, r == CardRank.Queen)).ToArray();

    public static GameObject At(string path) => Host.Find(path);

    public static T At<T>(string path) => Host.Find(path).GetComponent<T>();

    public static void Pointer(string path, string kind = "click")
    {
        Host.Pointer(Host.Find(path), kind);
        Host.Step();
    }

    public static string Text(string path) => At<TMPro.TextMeshProUGUI>(path).text;

    public static void DiscardPair(int first = 0, int second = 1)
    {
        Pointer("Canvas/PlayerHand/" + first);
        Pointer("Canvas/PlayerHand/" + second);
        Host.Run(0.4f);
    }

    public static int VisibleDeckCards()
    {
        Transform cards = Host.Find("Deck/Cards").transform;
        return Enumerable.Range(0, cards.childCount).Count(i => cards.GetChild(i).gameObject.activeSelf);
    }

    // Drains the deck, as draws from it would.
    public static void EmptyDeck(GameManager gm)
    {
        while (gm.DrawCard() != null)
        {
        }
    }
}
