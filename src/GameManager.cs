/*
 * Runs a pairing card game against an AI over repeated rounds, within a session that has a limited
 * number of lives. Each round builds a deck with cardsPerRank copies of every non-Queen rank plus
 * an optional spade queen, shuffles it, and deals six cards to each side in turn. Play then cycles
 * through player discards and steals, AI steals, automatic AI discards and end-of-turn draws until
 * the deck runs out and one side is left holding only the spade queen. Coroutines drive this
 * sequence and wait on DeckVisual callbacks. CurrentPhase and isAIProcessing gate the public input
 * methods, and the UI follows the On* events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Copies of each non-Queen rank in a fresh deck. With 2, each such rank starts with exactly
    /// one possible pair.
    /// </summary>
    [SerializeField] private int cardsPerRank = 2;
    /// <summary>
    /// Adds a single Queen flagged as the spade queen. GenerateDeck never makes any other Queen.
    /// </summary>
    [SerializeField] private bool addSpadeQueen = true;
    public int maxLives = 3;
    private List<Card> deck;
    /// <summary>
    /// Distinct ranks the player has discarded. Kept across rounds and cleared only by
    /// StartNewSession. AI discards never add to it.
    /// </summary>
    private HashSet<CardRank> collectedPairs = new HashSet<CardRank>();
    /// <summary>
    /// WinRound grants final victory once the collected count reaches this. Since Queens never
    /// pair, reaching it needs at least this many non-Queen ranks in CardRank.
    /// </summary>
    public const int TotalPairsToWin = 12;
    public List<Card> playerHand;
    public List<Card> aiHand;
    public DeckVisual deckVisual;
    public bool IsGameOver { get; private set; }
    public string ResultMessage { get; private set; }
    public int Lives { get; private set; }
    public bool IsFinalVictory { get; private set; }
    /// <summary>
    /// Set while an end-turn draw runs so repeated button presses are ignored. Cleared after the
    /// initial deal and after a draw that leaves cards in the deck.
    /// </summary>
    public bool IsEndTurnInProgress { get; private set; }
    public int CollectedPairsCount => collectedPairs.Count;
    
    /// <summary>
    /// Latched true once an end-turn draw empties the deck. From then on CheckLossByQueen is
    /// active, EndPlayerTurn is refused, and turns pass without the button.
    /// </summary>
    private bool deckEmpty;
    
    /// <summary>
    /// Decides draw order when two or more cards remain: true means the player draws first. Set by
    /// whichever side stole most recently.
    /// </summary>
    private bool lastStealByPlayer = true;
    /// <summary>
    /// Decides who gets a lone last card: the side that discarded a pair most recently.
    /// </summary>
    private bool lastPairByPlayer = true;
    /// <summary>
    /// Once the player has stolen, running out of pairs triggers an immediate AI counter-steal
    /// instead of waiting for the end-turn button.
    /// </summary>
    private bool playerStoleThisTurn;
    private bool isAIProcessing;

    public System.Action OnHandsChanged;
    public System.Action OnPhaseChanged;
    public System.Action<string> OnGameEnded;
    /// <summary>
    /// Receives the playerHand index the AI is about to take, raised two seconds before the card
    /// moves.
    /// </summary>
    public System.Action<int> OnAIStealHighlight;
    public System.Action<int> OnLivesChanged;
    /// <summary>
    /// Arguments are the collected count and TotalPairsToWin.
    /// </summary>
    public System.Action<int, int> OnPairsProgressChanged;

    public AudioSource PlayPairSound;
    public AudioSource SmehVedmiSound;
    public AudioSource TasovkaCard;
    public AudioSource VedmaLoseSong;
    public GameObject restartPanel;
    public GameObject exitButton;
    public GameObject flameSvech;
    public GameObject VedmaScreemer;
    public GameObject FonSound;
    public GameObject vedmaAi;
    public GameObject rukaVedmaAi;
    
    public enum GamePhase
    {
        Dealing,        // Раздача начальных 6 карт
        PlayerTurn,     // Ход игрока
        AITurn,         // Ход AI
        WaitingForEndTurn,  // Ожидание нажатия кнопки "Передать ход"
        RoundEnd,       // Конец раунда
        FinalGameOver   // Все 12 пар собраны, игра завершена
    }

    public GamePhase CurrentPhase { get; private set; }

    public bool IsAIProcessing
    {
        get => isAIProcessing;
    }

    public bool IsDeckEmpty => deckEmpty;

    private void Start()
    {
        StartNewSession();
    }

    public void StartNewSession()
    {
        // Stopping running coroutines keeps an earlier sequence from changing the new hands or
        // phase. Lives and collected ranks reset only here, not each round.
        StopAllCoroutines();
        IsGameOver = false;
        IsFinalVictory = false;
        Lives = maxLives;
        collectedPairs.Clear();
        OnLivesChanged?.Invoke(Lives);
        OnPairsProgressChanged?.Invoke(0, TotalPairsToWin);
        StartCoroutine(StartNewRound());
    }

    private IEnumerator StartNewRound()
    {
        // Per-round state resets here, while Lives and collectedPairs carry over from earlier
        // rounds.
        IsGameOver = false;
        ResultMessage = "";
        deckEmpty = false;
        lastStealByPlayer = true;
        lastPairByPlayer = true;
        isAIProcessing = false;
        playerStoleThisTurn = false;
    
        GenerateDeck();
        ShuffleDeck();
    
        playerHand = new List<Card>();
        aiHand = new List<Card>();
    
        // Listeners see empty hands before the return animation starts.
        OnHandsChanged?.Invoke();
        TasovkaCard.Play();
    
        // === АНИМАЦИЯ ВОЗВРАТА КАРТ В КОЛОДУ ===
        if (deckVisual != null)
        {
            bool cardsReturned = false;
            // The callback sets a local flag that WaitUntil polls every frame, so dealing starts
            // only after the animation reports completion.
            deckVisual.ResetDeckWithAnimation(deck.Count, () => cardsReturned = true);
            yield return new WaitUntil(() => cardsReturned);
        }
    
        yield return StartCoroutine(DealInitialCards());
    }

    private void GenerateDeck()
    {
        deck = new List<Card>();
    
        // Queen is skipped so the only Queen in play is the optional spade one. Example: 2 per
        // rank and N non-Queen ranks give 2N + 1 cards.
        foreach (CardRank rank in System.Enum.GetValues(typeof(CardRank)))
        {
            if (rank != CardRank.Queen)
            {
                for (int i = 0; i < cardsPerRank; i++)
                {
                    deck.Add(new Card(rank));
                }
            }
        }
    
        if (addSpadeQueen)
        {
            deck.Add(new Card(CardRank.Queen, true));
        }
        
        Debug.Log($"Колода сгенерирована: {deck.Count} карт");
        
        if (deckVisual != null)
        {
            deckVisual.SetCardCount(deck.Count);
        }
    }

    private void ShuffleDeck()
    {
        for (int i = 0; i < deck.Count; i++)
        {
            // Fisher–Yates shuffle. Integer Random.Range excludes its upper bound, so position i
            // swaps with a random position from i to the end, making every ordering equally
            // likely.
            int randomIndex = UnityEngine.Random.Range(i, deck.Count);
            (deck[i], deck[randomIndex]) = (deck[randomIndex], deck[i]);
        }
    }

    // Взять карту из колоды (внутренняя логика)
    public Card DrawCard()
    {
        if (deck == null || deck.Count == 0)
        {
            return null;
        }

        // Cards always leave from the front of the list. The shuffle is what makes that order
        // random.
        Card cardToTake = deck[0];
        deck.RemoveAt(0);
        return cardToTake;
    }

    // Получить текущий размер колоды
    public int GetDeckCount()
    {
        return deck != null ? deck.Count : 0;
    }

    // Раздача начальных 6 карт (по очереди: игрок-AI-игрок-AI...)
    private IEnumerator DealInitialCards()
    {
        // 6 раундов: всего по 6 карт каждому
        for (int i = 0; i < 6; i++)
        {
            // Карта игроку
            yield return StartCoroutine(AnimateDrawToPlayer());
            // Raised after every single card so the hands visibly grow one card at a time.
            OnHandsChanged?.Invoke();
        
            // Карта AI
            yield return StartCoroutine(AnimateDrawToAI());
            OnHandsChanged?.Invoke();
        }

        IsEndTurnInProgress = false;
        OnPhaseChanged?.Invoke();
        
        // Переходим к ходу игрока (он первый по условиям)
        yield return StartCoroutine(StartRoundAfterAIDiscard());
    }

    // Проверка AI после раздачи
    private IEnumerator StartRoundAfterAIDiscard()
    {
        // Input stays locked through the pause and the AI's automatic discards. Then the player
        // always acts first.
        isAIProcessing = true;
        yield return new WaitForSeconds(0.8f);
        yield return StartCoroutine(AIDiscardAllPairsCoroutine());
        isAIProcessing = false;
        TasovkaCard.Stop();
        if (IsGameOver) yield break;
        
        playerStoleThisTurn = false;
        CurrentPhase = GamePhase.PlayerTurn;
        OnPhaseChanged?.Invoke();
    }
    
    // Игрок выбрал пару (по индексам в руке)
    public void PlayerSelectPair(int index1, int index2)
    {
        if (IsGameOver || CurrentPhase != GamePhase.PlayerTurn || isAIProcessing) return;
        // Rejects a repeated index and any negative index before the hand is read.
        if (index1 == index2 || index1 < 0 || index2 < 0) return;
        if (index1 >= playerHand.Count || index2 >= playerHand.Count) return;
    
        Card c1 = playerHand[index1];
        Card c2 = playerHand[index2];
    
        if (!c1.CanPairWith(c2)) return;
    
        // The higher index is removed first so the lower one still points at the same card.
        // Example: for indices 1 and 4, removing 4 then 1 is correct, while removing 1 first would
        // shift the second card to 3.
        if (index1 > index2)
        {
            playerHand.RemoveAt(index1);
            playerHand.RemoveAt(index2);
        }
        else
        {
            playerHand.RemoveAt(index2);
            playerHand.RemoveAt(index1);
        }

        // Only the first discarded pair of each rank advances progress; later pairs of that rank
        // raise no progress event.
        if (!collectedPairs.Contains(c1.Rank))
        {
            collectedPairs.Add(c1.Rank);
            OnPairsProgressChanged?.Invoke(collectedPairs.Count, TotalPairsToWin);
        }
        
        Debug.Log($"Игрок сбросил пару: {c1} и {c2}. Всего собрано рангов: {collectedPairs.Count}/{TotalPairsToWin}");
        lastPairByPlayer = true;
        PlayPairSound.Play();
        OnHandsChanged?.Invoke();
        // Has effect only once the deck is empty. A player left with just the spade queen then
        // loses at once.
        CheckLossByQueen(playerHand, true);
        if (IsGameOver) return;
        StartCoroutine(PlayerDidActionSequence());
    }

    // Последовательность после действия игрока (AI сбрасывает пары)
    private IEnumerator PlayerDidActionSequence()
    {
        // After every player discard, the AI clears all of its own pairs before the player can act
        // again.
        isAIProcessing = true;
        yield return StartCoroutine(AIDiscardAllPairsCoroutine());
        isAIProcessing = false;
        if (IsGameOver) yield break;
        
        // With no deck there is no end-turn draw, so play passes straight to the AI's steal. If
        // the AI has no cards left, the round is lost.
        if (deckEmpty)
        {
            if (CheckLossByQueen(playerHand, true)) yield break;
            if (aiHand.Count == 0)
            {
                LoseRound("Вы проиграли! У вас осталась карта Пиковой дамы.");
                yield break;
            }
            // Продолжаем без кнопки
            isAIProcessing = false;
            StartAITurn();
            yield break;
        }
        
        // Out of pairs: after a steal this turn the AI counter-steals at once; otherwise the
        // player must press end turn. With pairs left, the phase stays PlayerTurn and listeners
        // just refresh.
        if (!HasPairInHand(playerHand))
        {
            if (playerStoleThisTurn)
            {
                StartCoroutine(AIResponseAfterPlayerSteal());
            }
            else
            {
                CurrentPhase = GamePhase.WaitingForEndTurn;
                OnPhaseChanged?.Invoke();
            }
        }
        else
        {
            OnPhaseChanged?.Invoke();
        }
    }

    // Игрок украл карту (по индексу у AI)
    public void PlayerStealSelectedCard(int aiCardIndex)
    {
        if (IsGameOver || CurrentPhase != GamePhase.PlayerTurn || isAIProcessing) return;
        // Stealing is allowed only when the player has no pair left to discard.
        if (aiHand.Count == 0 || HasPairInHand(playerHand)) return;
        if (aiCardIndex < 0 || aiCardIndex >= aiHand.Count) return;

        Card stolen = aiHand[aiCardIndex];
        aiHand.RemoveAt(aiCardIndex);
        playerHand.Add(stolen);
        
        Debug.Log($"Игрок украл карту: {stolen}");
        playerStoleThisTurn = true;
        lastStealByPlayer = true;
        OnHandsChanged?.Invoke();
        
        CheckLossByQueen(playerHand, true);
        if (IsGameOver) return;
        
        // If the stolen card makes a pair, the player keeps control to discard it. Otherwise, with
        // the deck empty the AI takes its turn; while cards remain, the AI counter-steals.
        if (HasPairInHand(playerHand))
        {
            CurrentPhase = GamePhase.PlayerTurn;
            OnPhaseChanged?.Invoke();
        }
        else if (deckEmpty)
        {
            StartAITurn();
        }
        else
        {
            StartCoroutine(AIResponseAfterPlayerSteal());
        }
    }

    private void StartAITurn()
    {
        if (IsGameOver) return;
        
        // An AI with no cards leaves nothing to steal, and the round is counted as the player's
        // loss.
        if (aiHand.Count == 0)
        {
            isAIProcessing = false;
            LoseRound("Вы проиграли! Осталась одна Пиковая дама.");
            return;
        }

        CurrentPhase = GamePhase.AITurn;
        OnPhaseChanged?.Invoke();
        StartCoroutine(AIActiveStealRoutine());
    }

    private IEnumerator AIActiveStealRoutine()
    {
        isAIProcessing = true;
        OnPhaseChanged?.Invoke();
        yield return new WaitForSeconds(1f);

        if (IsGameOver) yield break;

        if (playerHand.Count > 0)
        {
            // The AI picks uniformly at random. Because the hand is read again after the
            // two-second highlight, the index is rechecked, falling back to the last card if the
            // hand shrank.
            int stealIndex = UnityEngine.Random.Range(0, playerHand.Count);
            OnAIStealHighlight?.Invoke(stealIndex);
            yield return new WaitForSeconds(2f);

            if (stealIndex < playerHand.Count)
            {
                Card stolenCard = playerHand[stealIndex];
                playerHand.RemoveAt(stealIndex);
                aiHand.Add(stolenCard);
                Debug.Log($"AI украл карту: {stolenCard}");
            }
            else if (playerHand.Count > 0)
            {
                Card stolenCard = playerHand[playerHand.Count - 1];
                playerHand.RemoveAt(playerHand.Count - 1);
                aiHand.Add(stolenCard);
                Debug.Log($"AI украл карту (fallback): {stolenCard}");
            }

            lastStealByPlayer = false;
            OnHandsChanged?.Invoke();
        }

        yield return StartCoroutine(AIDiscardAllPairsCoroutine());
        isAIProcessing = false;
        if (IsGameOver) yield break;
        
        // The player's check runs first and short-circuits. The AI holding only the spade queen
        // ends the round as the player's win.
        if (CheckLossByQueen(playerHand, true) || CheckLossByQueen(aiHand, false)) yield break;

        CurrentPhase = GamePhase.PlayerTurn;
        playerStoleThisTurn = false;
        OnPhaseChanged?.Invoke();
    }

    private IEnumerator AIResponseAfterPlayerSteal()
    {
        isAIProcessing = true;
        OnPhaseChanged?.Invoke();
        yield return new WaitForSeconds(0.3f);
        
        if (playerHand.Count > 0)
        {
            // Same pick, highlight and recheck as in the AI's own turn, but with a shorter lead-in
            // pause.
            int aiStealIndex = UnityEngine.Random.Range(0, playerHand.Count);
            OnAIStealHighlight?.Invoke(aiStealIndex);
            yield return new WaitForSeconds(2f);
            
            if (aiStealIndex < playerHand.Count)
            {
                Card stolen = playerHand[aiStealIndex];
                playerHand.RemoveAt(aiStealIndex);
                aiHand.Add(stolen);
                Debug.Log($"AI украл карту: {stolen}");
            }
            else if (playerHand.Count > 0)
            {
                Card stolen = playerHand[playerHand.Count - 1];
                playerHand.RemoveAt(playerHand.Count - 1);
                aiHand.Add(stolen);
                Debug.Log($"AI украл карту (fallback): {stolen}");
            }
            lastStealByPlayer = false;
            OnHandsChanged?.Invoke();
        }

        yield return StartCoroutine(AIDiscardAllPairsCoroutine());
        isAIProcessing = false;
        if (IsGameOver) yield break;

        // With the deck empty the player acts next. Otherwise the player either discards or waits
        // for the end-turn button, depending on HasPairInHand.
        if (deckEmpty)
        {
            CurrentPhase = GamePhase.PlayerTurn;
            playerStoleThisTurn = false;
            OnPhaseChanged?.Invoke();
            yield break;
        }

        if (HasPairInHand(playerHand))
        {
            CurrentPhase = GamePhase.PlayerTurn;
        }
        else
        {
            CurrentPhase = GamePhase.WaitingForEndTurn;
        }
        OnPhaseChanged?.Invoke();
    }

    // Кнопка "Передать ход"
    public void EndPlayerTurn()
    {
        // Refused once the deck is empty, since there is nothing left to draw.
        if (IsGameOver || deckEmpty || isAIProcessing || IsEndTurnInProgress)
            return;

        if (CurrentPhase == GamePhase.WaitingForEndTurn)
        {
            IsEndTurnInProgress = true;
            OnPhaseChanged?.Invoke();
            StartCoroutine(DoRoundEndDrawCoroutine());
        }
        else if (CurrentPhase == GamePhase.PlayerTurn && !HasPairInHand(playerHand) && aiHand.Count == 0 && !playerStoleThisTurn)
        {
            IsEndTurnInProgress = true;
            OnPhaseChanged?.Invoke();
            StartCoroutine(DoRoundEndDrawCoroutine());
        }
    }

    private IEnumerator DoRoundEndDrawCoroutine()
{
    isAIProcessing = true;
    OnPhaseChanged?.Invoke();
    
    // With two or more cards, each side draws one, the last stealer first. Example: the AI stole
    // last and 5 cards remain, so the AI draws, then the player, leaving 3.
    if (deck.Count >= 2)
    {
        if (lastStealByPlayer)
        {
            yield return StartCoroutine(AnimateDrawToPlayer());
            yield return StartCoroutine(AnimateDrawToAI());
        }
        else
        {
            yield return StartCoroutine(AnimateDrawToAI());
            yield return StartCoroutine(AnimateDrawToPlayer());
        }
        Debug.Log("Добор по 1 карте.");
    }
    else if (deck.Count == 1)
    {
        // A single remaining card goes to whoever discarded a pair most recently.
        if (lastPairByPlayer)
            yield return StartCoroutine(AnimateDrawToPlayer());
        else
            yield return StartCoroutine(AnimateDrawToAI());
        Debug.Log("Последняя карта выдана.");
    }
    
    if (deckVisual != null)
        deckVisual.SetCardCount(deck.Count);
    
    OnHandsChanged?.Invoke();
    
    // The only place deckEmpty becomes true, which switches on the spade-queen endings.
    if (deck.Count == 0)
        deckEmpty = true;
    
    yield return StartCoroutine(AIDiscardAllPairsCoroutine());
    isAIProcessing = false;
    
    if (IsGameOver)
    {
        isAIProcessing = false;
        yield break;
    }
    
    // Deck exhausted: check both spade-queen endings, otherwise the player acts next with the
    // end-turn button now refused.
    if (deckEmpty)
    {
        if (CheckLossByQueen(playerHand, true) || CheckLossByQueen(aiHand, false))
        {
            isAIProcessing = false;
            yield break;
        }
        CurrentPhase = GamePhase.PlayerTurn;
        playerStoleThisTurn = false;
        OnPhaseChanged?.Invoke();
        isAIProcessing = false;
        yield break;
    }
    
    // НОВЫЙ РАУНД: сначала AI сбрасывает пары
    isAIProcessing = false;
    // Cards remain, so the next cycle starts the same way as after the deal: AI discards, then the
    // player's turn.
    IsEndTurnInProgress = false;
    OnPhaseChanged?.Invoke();
    StartCoroutine(StartRoundAfterAIDiscard());
}
    
    // Анимированный draw в руку игрока
    private IEnumerator AnimateDrawToPlayer()
    {
        bool finished = false;
        deckVisual?.DrawToPlayer(() => finished = true);
        yield return new WaitUntil(() => finished);
        
        // The card leaves the deck only after the animation callback, so the hand changes once the
        // card has visually arrived.
        var card = DrawCard();
        // DrawCard returns null when the deck is empty, and then nothing is added.
        if (card != null)
            playerHand.Add(card);
    }

    // Анимированный draw в руку AI
    private IEnumerator AnimateDrawToAI()
    {
        bool finished = false;
        deckVisual?.DrawToAI(() => finished = true);
        yield return new WaitUntil(() => finished);
        
        var card = DrawCard();
        if (card != null)
            aiHand.Add(card);
    }

    // AI сбрасывает все пары
    private IEnumerator AIDiscardAllPairsCoroutine()
    {
        // Finds the first pair, removes it, pauses 0.4 s, then rescans from the start because
        // removal shifts indices. Stops after a full scan finds no pair. j is removed before i
        // because j is always greater.
        bool pairFound;
        do
        {
            pairFound = false;
            for (int i = 0; i < aiHand.Count; i++)
            {
                if (aiHand[i] == null) continue;
                for (int j = i + 1; j < aiHand.Count; j++)
                {
                    if (aiHand[j] == null) continue;
                    if (aiHand[i].CanPairWith(aiHand[j]))
                    {
                        Card card1 = aiHand[i];
                        Card card2 = aiHand[j];
                        aiHand.RemoveAt(j);
                        aiHand.RemoveAt(i);
                        lastPairByPlayer = false;
                        Debug.Log($"AI сбросил пару: {card1} и {card2}");
                        OnHandsChanged?.Invoke();
                        yield return new WaitForSeconds(0.4f);
                        pairFound = true;
                        break;
                    }
                }
                if (pairFound) break;
            }
        } while (pairFound);
    }

    // Проверка наличия пары в руке
    public bool HasPairInHand(List<Card> hand)
    {
        if (hand == null) return false;
        // Compares every unordered pair of positions once, skipping null entries.
        for (int i = 0; i < hand.Count; i++)
        {
            if (hand[i] == null) continue;
            for (int j = i + 1; j < hand.Count; j++)
            {
                if (hand[j] == null) continue;
                if (hand[i].CanPairWith(hand[j]))
                    return true;
            }
        }
        return false;
    }

    // Проверка условия поражения (осталась только Дама пик)
    private bool CheckLossByQueen(List<Card> hand, bool isPlayer)
    {
        // Spade-queen endings apply only after the deck is exhausted, and only when the hand is
        // exactly that one card.
        if (!deckEmpty) return false;
        if (hand == null) return false;
        
        if (hand.Count == 1 && hand[0] != null && hand[0].IsSpadeQueen)
        {
            if (isPlayer)
            {
                LoseRound("Вы проиграли! Осталась одна Пиковая дама.");
            }
            else
            {
                WinRound();
            }
            return true;
        }
        return false;
    }
    private void WinRound()
    {
        TasovkaCard.Stop();
        VedmaLoseSong.Play();
        IsGameOver = true;
        
        // Final victory needs TotalPairsToWin distinct ranks discarded across all rounds.
        // Otherwise a new round follows the round-end pause, with lives unchanged.
        if (collectedPairs.Count >= TotalPairsToWin)
        {
            IsFinalVictory = true;
            ResultMessage = "Абсолютная победа! Все 12 пар собраны!";
            Debug.Log(ResultMessage);
            OnGameEnded?.Invoke(ResultMessage);
            OnPhaseChanged?.Invoke();
            StartCoroutine(FinalPobeda());
            return;
        }
        
        // Продолжаем игру (не перезапускаем)
        ResultMessage = "Раунд выигран! Карта у Пиковой Дамы. Продолжаем собирать пары...";
        Debug.Log(ResultMessage);
        OnGameEnded?.Invoke(ResultMessage);
        OnPhaseChanged?.Invoke();
        StartCoroutine(ProceedAfterRoundEnd(true));
    }
    private IEnumerator FinalPobeda()
    {
        // Hides the candle, AI figures and background sound in stages, then reveals the exit
        // button.
        CurrentPhase = GamePhase.FinalGameOver;
        OnPhaseChanged?.Invoke();
        yield return new WaitForSeconds(1f);
        flameSvech.SetActive(false);
        vedmaAi.SetActive(false);
        rukaVedmaAi.SetActive(false);
        FonSound.SetActive(false);
        yield return new WaitForSeconds(3f);
        exitButton.SetActive(true);
    }
    private void LoseRound(string message)
    {
        TasovkaCard.Stop();
        SmehVedmiSound.Play();
        IsGameOver = true;
        // Each lost round costs one life. At zero the session ends through FinalLose; otherwise a
        // new round follows.
        Lives--;
        OnLivesChanged?.Invoke(Lives);
        
        if (Lives <= 0)
        {
            IsFinalVictory = false;
            ResultMessage = "Вы проиграли!";
            Debug.Log(ResultMessage);
            OnGameEnded?.Invoke(ResultMessage);
            OnPhaseChanged?.Invoke();
            StartCoroutine(FinalLose());
            return;
        }
        
        ResultMessage = message + " Ваш рассудок помутнился";
        Debug.Log(ResultMessage);
        OnGameEnded?.Invoke(ResultMessage);
        OnPhaseChanged?.Invoke();
        StartCoroutine(ProceedAfterRoundEnd(false));
    }

    IEnumerator FinalLose()
    {
        CurrentPhase = GamePhase.FinalGameOver;
        OnPhaseChanged?.Invoke();
        yield return new WaitForSeconds(1f);
        // Staged teardown ending with the screamer object and then the restart panel.
        flameSvech.SetActive(false);
        FonSound.SetActive(false);
        yield return new WaitForSeconds(3f);
        vedmaAi.SetActive(false);
        rukaVedmaAi.SetActive(false);
        VedmaScreemer.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        restartPanel.SetActive(true);
    }

    private IEnumerator ProceedAfterRoundEnd(bool playerWon)
    {
        CurrentPhase = GamePhase.RoundEnd;
        OnPhaseChanged?.Invoke();
        yield return new WaitForSeconds(2f);
        if (!IsFinalVictory && Lives > 0)
        {
            // Yielding the enumerator runs the new round inside this coroutine, so it finishes
            // dealing before this coroutine ends.
            yield return StartNewRound();
        }
    }
}
