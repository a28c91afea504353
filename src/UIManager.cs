/*
 * Builds the hand displays from GameManager state and turns clicks into game actions. Start
 * subscribes to the GameManager's events: a hand change rebuilds all card UIs, a phase change
 * updates the info text and what responds to clicks, a game end shows its message, and a steal
 * highlight tints a player card. Player card UIs map by list index onto gm.playerHand and AI card
 * UIs onto gm.aiHand, so every index passed back to gm relies on the order RefreshUI built. Player
 * clicks pick two cards for a pair; when the hand has no pair, clicking an AI card steals it.
 */
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    [Header("UI элементы")]
    public Transform playerHandPanel;
    public Transform aiHandPanel;
    public GameObject cardPrefab;
    public Button endTurnButton;
    public TextMeshProUGUI infoText;
    public TextMeshProUGUI deckCountText;

    [Header("Спрайты карт")]
    public Sprite[] rankSprites = new Sprite[12];
    public Sprite cardBackSprite;
    public Sprite spadeQueenSprite;

    [Header("Раскладка карт игрока")]
    [SerializeField] private float cardOverlapOffset = 60f;
    [SerializeField] private float cardVerticalSpacing = 10f;
    [SerializeField] private bool centerCards = true;

    /// <summary>
    /// Taken from the same GameObject; when it is missing, Start stops before subscribing or wiring
    /// the button.
    /// </summary>
    private GameManager gm;
    /// <summary>
    /// First and second card of the pair being chosen, null when nothing is selected; cleared on
    /// each rebuild because the UIs they point to are destroyed.
    /// </summary>
    private CardUI selectedCard1;
    private CardUI selectedCard2;
    /// <summary>
    /// Parallel to gm.playerHand, entry i showing card i; AnimatePairAndDiscard removes the two
    /// paired entries before the hand itself changes.
    /// </summary>
    private List<CardUI> playerCardUIs = new List<CardUI>();
    private List<CardUI> aiCardUIs = new List<CardUI>();

    void Start()
    {
        gm = GetComponent<GameManager>();
        if (gm == null)
        {
            Debug.LogError("UIManager: GameManager не найден на объекте!");
            return;
        }

        gm.OnHandsChanged += RefreshUI;
        gm.OnPhaseChanged += UpdateUIForPhase;
        gm.OnGameEnded += ShowGameOver;
        gm.OnAIStealHighlight += HighlightCardRed;

        endTurnButton.onClick.AddListener(OnEndTurnClicked);
        // The button stays off until a phase update enables it.
        endTurnButton.interactable = false;
    }

    /// <summary>
    /// Destroys and recreates every card UI from the current hands instead of updating them, which
    /// keeps list indices aligned with the hands.
    /// </summary>
    void RefreshUI()
    {
        if (gm == null) return;

        selectedCard1 = null;
        selectedCard2 = null;

        foreach (var ui in playerCardUIs)
        {
            Destroy(ui.gameObject);
        }
        playerCardUIs.Clear();

        foreach (var ui in aiCardUIs)
        {
            Destroy(ui.gameObject);
        }
        aiCardUIs.Clear();

        foreach (var card in gm.playerHand)
        {
            GameObject cardObj = Instantiate(cardPrefab, playerHandPanel);
            CardUI ui = cardObj.GetComponent<CardUI>();

            Sprite sprite = GetSpriteForCard(card);
            ui.SetCardSprite(sprite);

            ui.OnCardClicked += OnPlayerCardClicked;
            playerCardUIs.Add(ui);
        }

        foreach (var card in gm.aiHand)
        {
            GameObject cardObj = Instantiate(cardPrefab, aiHandPanel);
            CardUI ui = cardObj.GetComponent<CardUI>();
            // AI cards always show the back sprite; they are identified only by their list index.
            ui.SetCardSprite(cardBackSprite);
            ui.OnCardClicked += OnAICardClicked;
            aiCardUIs.Add(ui);
        }

        if (deckCountText != null)
        {
            deckCountText.text = $"{gm.GetDeckCount()}";
        }

        // During dealing every new card is made non-interactable; UpdateUIForPhase at the end
        // applies the rest of the phase's state.
        if (gm.CurrentPhase == GameManager.GamePhase.Dealing)
        {
            foreach (var c in playerCardUIs)
                c.SetInteractable(false);

            foreach (var c in aiCardUIs)
                c.SetInteractable(false);
        }

        // Forces the panels' layout to compute now, so card sizes are current when the arrangement
        // reads rect.width.
        LayoutRebuilder.ForceRebuildLayoutImmediate(playerHandPanel as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(aiHandPanel as RectTransform);

        ArrangePlayerCardsAsFan();

        // This runs last, so its straight overlapping row with zero rotation is the placement that
        // remains.
        ArrangePlayerCardsOverlap();

        UpdateUIForPhase();
    }

    /// <summary>
    /// The queen of spades has its own sprite; any other card uses rankSprites at rank minus 2, so
    /// rank value 2 maps to slot 0 and, with 12 slots, values 2 to 13 have sprites while anything
    /// else returns null.
    /// </summary>
    private Sprite GetSpriteForCard(Card card)
    {
        if (card == null) return null;

        if (card.IsSpadeQueen)
        {
            return spadeQueenSprite;
        }

        if (rankSprites == null || rankSprites.Length == 0) return null;

        int baseRankIndex = (int)card.Rank - 2;

        if (baseRankIndex >= 0 && baseRankIndex < rankSprites.Length)
        {
            return rankSprites[baseRankIndex];
        }

        return null;
    }

    /// <summary>
    /// Pair selection, only used on the player's turn while the hand holds a pair. A first click
    /// selects; clicking the same card again cancels; a different second card is checked against
    /// the first by hand index and either starts the discard or clears both. The last branch covers
    /// any other selection state and restarts it with the clicked card.
    /// </summary>
    void OnPlayerCardClicked(CardUI clickedUI)
    {
        if (gm == null || gm.IsGameOver) return;
        if (gm.CurrentPhase != GameManager.GamePhase.PlayerTurn) return;

        if (!gm.HasPairInHand(gm.playerHand)) return;

        if (selectedCard1 == null && selectedCard2 == null)
        {
            selectedCard1 = clickedUI;
            clickedUI.Select();
        }
        else if (selectedCard1 != null && selectedCard2 == null)
        {
            if (selectedCard1 == clickedUI)
            {
                selectedCard1.Deselect();
                selectedCard1 = null;
                return;
            }

            selectedCard2 = clickedUI;
            clickedUI.Select();

            int idx1 = playerCardUIs.IndexOf(selectedCard1);
            int idx2 = playerCardUIs.IndexOf(selectedCard2);

            // An index of -1 means a selected UI is no longer in the list, so the attempt is
            // dropped.
            if (idx1 >= 0 && idx2 >= 0)
            {
                var c1 = gm.playerHand[idx1];
                var c2 = gm.playerHand[idx2];

                if (c1.CanPairWith(c2))
                {
                    StartCoroutine(AnimatePairAndDiscard(idx1, idx2, selectedCard1, selectedCard2));
                }
                else
                {
                    selectedCard1.Deselect();
                    selectedCard2.Deselect();
                    selectedCard1 = null;
                    selectedCard2 = null;
                }
            }
            else
            {
                selectedCard1.Deselect();
                selectedCard2.Deselect();
                selectedCard1 = null;
                selectedCard2 = null;
            }
        }
        else
        {
            ClearSelection();
            selectedCard1 = clickedUI;
            clickedUI.Select();
        }
    }

    /// <summary>
    /// Locking runs before the removal, so the two dissolving cards are locked along with the rest;
    /// removal keeps later index lookups from finding them. After 0.35 seconds the hand indices
    /// taken at click time go to gm.PlayerSelectPair, valid because gm.playerHand has not changed
    /// in between.
    /// </summary>
    private IEnumerator AnimatePairAndDiscard(int idx1, int idx2, CardUI card1, CardUI card2)
    {
        SetAllCardsInteractable(false);
        card1.PlayDissolve();
        card2.PlayDissolve();

        selectedCard1 = null;
        selectedCard2 = null;
        playerCardUIs.Remove(card1);
        playerCardUIs.Remove(card2);

        yield return new WaitForSeconds(0.35f);

        gm.PlayerSelectPair(idx1, idx2);
    }

    private void SetAllCardsInteractable(bool interactable)
    {
        foreach (var ui in playerCardUIs)
        {
            if (ui != null) ui.SetInteractable(interactable);
        }
    }

    void ClearSelection()
    {
        if (selectedCard1) selectedCard1.Deselect();
        if (selectedCard2) selectedCard2.Deselect();
        selectedCard1 = null;
        selectedCard2 = null;
    }

    /// <summary>
    /// Stealing needs the player's turn, no pair in hand and a non-empty AI hand; the clicked UI's
    /// list position is the index passed on.
    /// </summary>
    void OnAICardClicked(CardUI clickedUI)
    {
        if (gm == null || gm.IsGameOver) return;
        if (gm.CurrentPhase != GameManager.GamePhase.PlayerTurn) return;
        if (gm.HasPairInHand(gm.playerHand)) return;
        if (gm.aiHand.Count == 0) return;

        int index = aiCardUIs.IndexOf(clickedUI);
        if (index < 0) return;

        gm.PlayerStealSelectedCard(index);
    }

    void OnEndTurnClicked()
    {
        // Checking interactable ignores stale clicks, and turning it off before EndPlayerTurn
        // keeps a quick second click from ending the turn twice.
        if (gm != null && endTurnButton.interactable)
        {
            endTurnButton.interactable = false;
            gm.EndPlayerTurn();
        }
    }

    /// <summary>
    /// The index refers to playerCardUIs, which must match gm.playerHand when the event fires;
    /// out-of-range indices are ignored.
    /// </summary>
    void HighlightCardRed(int index)
    {
        if (playerCardUIs == null || index < 0 || index >= playerCardUIs.Count) return;
        StartCoroutine(FlashRed(playerCardUIs[index]));
    }

    /// <summary>
    /// Tints the card UI's Image red; a null card or one without an Image is skipped.
    /// </summary>
    private IEnumerator FlashRed(CardUI cardUI)
    {
        Image img = cardUI?.GetComponent<Image>();
        if (img == null) yield break;
        img.color = Color.red;
        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Game over takes precedence over any phase. Otherwise AI cards are locked first in every
    /// phase and reopened only in the steal case below.
    /// </summary>
    void UpdateUIForPhase()
    {
        if (gm == null) return;

        if (gm.IsGameOver)
        {
            endTurnButton.interactable = false;
            SetAllAICardsInteractable(false);
            infoText.text = gm.ResultMessage;
            return;
        }

        SetAllAICardsInteractable(false);

        switch (gm.CurrentPhase)
        {
            case GameManager.GamePhase.Dealing:
                infoText.text = "Раздача карт...";
                endTurnButton.interactable = false;
                break;

            case GameManager.GamePhase.PlayerTurn:
                // Within the player's turn the message is picked in priority order: AI still
                // processing, a pair available, a steal possible, then nothing to do. Only the
                // last allows ending the turn, and then only while the deck has cards and no end
                // turn is running. Example: no pair and 3 AI cards give the steal message and
                // unlock the AI cards.
                bool canMatchInHand = gm.HasPairInHand(gm.playerHand);
                foreach (var c in playerCardUIs)
                    c.SetInteractable(true);

                if (gm.IsAIProcessing)
                {
                    infoText.text = "Ход Пиковой Дамы...";
                    endTurnButton.interactable = false;
                }
                else if (canMatchInHand)
                {
                    infoText.text = "Выберите две одинаковые карты.";
                    endTurnButton.interactable = false;
                }
                else if (gm.aiHand.Count > 0)
                {
                    infoText.text = "У вас нет пар. Кликните по карте противника, чтобы взять её.";
                    endTurnButton.interactable = false;
                    SetAllAICardsInteractable(true);
                }
                else
                {
                    infoText.text = "У вас нет пар и у Пиковой Дамы пустая рука.";
                    endTurnButton.interactable = !gm.IsDeckEmpty && !gm.IsEndTurnInProgress;    
                }

                break;

            case GameManager.GamePhase.AITurn:
                infoText.text = "Ход Пиковой Дамы...";
                endTurnButton.interactable = false;
                break;

            case GameManager.GamePhase.WaitingForEndTurn:
                infoText.text = "Нажмите «Конец хода» для добора карт.";
                // Ending the turn again needs cards in the deck and no end turn already in
                // progress.
                endTurnButton.interactable = !gm.IsDeckEmpty && !gm.IsEndTurnInProgress;
                break;

            case GameManager.GamePhase.RoundEnd:
                infoText.text = gm.ResultMessage;
                endTurnButton.interactable = false;
                break;

            case GameManager.GamePhase.FinalGameOver:
                infoText.text = gm.ResultMessage;
                endTurnButton.interactable = false;
                break;
        }
    }

    private void SetAllAICardsInteractable(bool interactable)
    {
        foreach (var ui in aiCardUIs)
        {
            if (ui != null) ui.SetInteractable(interactable);
        }
    }

    /// <summary>
    /// Shows the game-ended message and locks the end button and AI cards; player card
    /// interactability is left as it is.
    /// </summary>
    void ShowGameOver(string message)
    {
        infoText.text = message;
        endTurnButton.interactable = false; 
        SetAllAICardsInteractable(false);
    }

    void OnDestroy()
    {
        if (gm != null)
        {
            gm.OnHandsChanged -= RefreshUI;
            gm.OnPhaseChanged -= UpdateUIForPhase;
            gm.OnGameEnded -= ShowGameOver;
            gm.OnAIStealHighlight -= HighlightCardRed;
        }
    }

    /// <summary>
    /// Places cards on an arc of radius 150 spanning 25 degrees, each turned by its own angle.
    /// Example: 3 cards give step 12.5 and angles -12.5, 0 and 12.5; a single card gets step 0 and
    /// sits at -12.5.
    /// </summary>
    void ArrangePlayerCardsAsFan()
    {
        int count = playerCardUIs.Count;
        if (count == 0) return;

        float maxSpreadAngle = 25f;
        float radius = 150f;

        float halfSpread = maxSpreadAngle / 2f;
        float angleStart = -halfSpread;
        float angleStep = count > 1 ? maxSpreadAngle / (count - 1) : 0f;

        for (int i = 0; i < count; i++)
        {
            float angle = angleStart + angleStep * i;
            Quaternion rotation = Quaternion.Euler(0, 0, angle);

            Vector3 offset = rotation * Vector3.up * radius;

            RectTransform rt = playerCardUIs[i].GetComponent<RectTransform>();
            rt.localPosition = offset;
            rt.localRotation = rotation;
        }
    }

    /// <summary>
    /// Lays the player cards in a row, each shifted cardOverlapOffset from the previous, centered
    /// when centerCards is set; the first card's width stands for all. Example: width 100, offset
    /// 60 and 4 cards give total 280 and startX -90, so x is -90, -30, 30 and 90.
    /// </summary>
    void ArrangePlayerCardsOverlap()
    {
        int count = playerCardUIs.Count;
        if (count == 0) return;

        float cardWidth = playerCardUIs[0].GetComponent<RectTransform>().rect.width;

        float totalWidth = cardWidth + (count - 1) * cardOverlapOffset;

        float startX = centerCards ? -totalWidth / 2f + cardWidth / 2f : 0;

        for (int i = 0; i < count; i++)
        {
            RectTransform rt = playerCardUIs[i].GetComponent<RectTransform>();

            float x = startX + i * cardOverlapOffset;

            rt.localPosition = new Vector3(x, 0f, 0);

            rt.localRotation = Quaternion.identity;
        }

        // Sibling order matches list order, so each later card is drawn over the right part of the
        // one before it.
        for (int i = 0; i < count; i++)
        {
            playerCardUIs[i].transform.SetSiblingIndex(i);
        }
    }
}
