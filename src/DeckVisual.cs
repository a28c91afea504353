/*
 * Shows a card stack as a fixed set of pre-placed child objects of deckRoot, activating only the
 * top few that match a logical card count, and animates single draws and a deck refill. Awake
 * caches the children in sibling order and hides them. SetCardCount, a finished draw and a
 * finished reset each store a count in currentTotalCards and call UpdateVisibility, which shows
 * the children just below that count. A draw takes the child at index count-1 as the top card,
 * flies it to a target, puts it back and lowers the count by one. The count starts at zero, so a
 * draw before any count is set does nothing but call back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeckVisual : MonoBehaviour
{
    [Header("Родитель со всеми картами (25 шт., уже расставлены)")]
    [SerializeField] private Transform deckRoot;

    [Header("Цели для анимации")]
    [SerializeField] private Transform playerTarget;
    [SerializeField] private Transform aiTarget;

    [Header("Отображение стопки")]
    [SerializeField] private int maxVisibleCards = 4;
    
    [Header("Анимация полёта")]
    [SerializeField] private float flyDuration = 0.5f;
    [SerializeField] private AnimationCurve flyCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Анимация сброса колоды")]
    [SerializeField] private float resetDuration = 0.3f;
    [SerializeField] private float resetHeight = 1.0f;

    /// <summary>
    /// Children of deckRoot in sibling order, where index i is card i and the highest index in use
    /// is the top of the stack. It stays null when deckRoot is unassigned; the other methods then
    /// return early, invoking onComplete where they take one.
    /// </summary>
    private Transform[] allCards;
    /// <summary>
    /// Logical number of cards left, which can differ from the child count; UpdateVisibility only
    /// shows indices that exist.
    /// </summary>
    private int currentTotalCards;

    void Awake()
    {
        if (deckRoot == null)
        {
            Debug.LogError("DeckVisual: deckRoot не назначен!");
            return;
        }

        allCards = new Transform[deckRoot.childCount];
        for (int i = 0; i < allCards.Length; i++)
        {
            allCards[i] = deckRoot.GetChild(i);
        }

        foreach (var card in allCards)
        {
            card.gameObject.SetActive(false);
        }
    }

    public void SetCardCount(int total)
    {
        if (allCards == null) return;
        
        currentTotalCards = total;
        UpdateVisibility();
    }

    public void DrawToPlayer(Action onComplete)
    {
        StartCoroutine(AnimateDraw(playerTarget, onComplete));
    }

    public void DrawToAI(Action onComplete)
    {
        StartCoroutine(AnimateDraw(aiTarget, onComplete));
    }

    public void ResetDeckWithAnimation(int total, Action onComplete)
    {
        StartCoroutine(ResetDeckAnimationCoroutine(total, onComplete));
    }

    /// <summary>
    /// Hides every card, lifts the top visible ones by resetHeight and lowers them back over
    /// resetDuration, then stores total and applies it through UpdateVisibility before calling
    /// back.
    /// </summary>
    private IEnumerator ResetDeckAnimationCoroutine(int total, Action onComplete)
    {
        if (allCards == null)
        {
            onComplete?.Invoke();
            yield break;
        }

        foreach (var card in allCards)
        {
            card.gameObject.SetActive(false);
        }

        // Example: total 10 and maxVisibleCards 4 give startIndex 6, so children 6 to 9 drop into
        // place; total 2 gives startIndex 0 and two cards.
        int visibleCount = Mathf.Min(maxVisibleCards, total);
        int startIndex = total - visibleCount; 

        List<Transform> cardsToAnim = new List<Transform>();
        List<Vector3> originalLocalPositions = new List<Vector3>();

        for (int i = 0; i < visibleCount; i++)
        {
            int index = startIndex + i;
            // Indices outside the child array are skipped, so a total larger than the number of
            // children animates fewer cards.
            if (index >= 0 && index < allCards.Length)
            {
                Transform card = allCards[index];
                card.gameObject.SetActive(true);
                
                Vector3 originalLocalPos = card.localPosition;
                card.localPosition = originalLocalPos + Vector3.up * resetHeight;
                
                cardsToAnim.Add(card);
                originalLocalPositions.Add(originalLocalPos);
            }
        }

        float elapsed = 0f;
        // Lerp clamps t once elapsed passes resetDuration, and the loop after this one snaps each
        // card to its stored position.
        while (elapsed < resetDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / resetDuration;
            
            for (int i = 0; i < cardsToAnim.Count; i++)
            {
                // The start is rebuilt from the saved position each frame instead of being read
                // from the transform, so each card moves on a straight line from lifted to rest.
                Vector3 start = originalLocalPositions[i] + Vector3.up * resetHeight;
                Vector3 end = originalLocalPositions[i];
                cardsToAnim[i].localPosition = Vector3.Lerp(start, end, t);
            }
            yield return null;
        }

        for (int i = 0; i < cardsToAnim.Count; i++)
        {
            cardsToAnim[i].localPosition = originalLocalPositions[i];
        }

        currentTotalCards = total;
        UpdateVisibility();

        onComplete?.Invoke();
    }

    /// <summary>
    /// With no cards onComplete still fires, so the caller's sequence continues.
    /// </summary>
    private IEnumerator AnimateDraw(Transform target, Action onComplete)
    {
        if (allCards == null || currentTotalCards <= 0)
        {
            onComplete?.Invoke();
            yield break;
        }

        int topCardIndex = currentTotalCards - 1;
        Transform card = allCards[topCardIndex];

        card.gameObject.SetActive(true);

        Vector3 originalLocalPos = card.localPosition;
        Transform originalParent = card.parent;

        // Detaching keeps the world position, so the card can move in world space toward target
        // without deckRoot's transform affecting it.
        card.SetParent(null);

        Vector3 startPos = card.position;
        
        float elapsed = 0f;
        while (elapsed < flyDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / flyDuration;
            // flyCurve reshapes progress before the lerp; target.position is read every frame, so
            // a moving target is followed.
            card.position = Vector3.Lerp(startPos, target.position, flyCurve.Evaluate(t));
            yield return null;
        }

        // The card returns to its original parent and local position and is hidden;
        // UpdateVisibility then shows the new top cards for the lowered count.
        card.SetParent(originalParent);
        card.localPosition = originalLocalPos;

        card.gameObject.SetActive(false);
        
        currentTotalCards--;
        UpdateVisibility();

        onComplete?.Invoke();
    }

    private void UpdateVisibility()
    {
        if (allCards == null) return;

        // Example: 2 cards left and maxVisibleCards 4 give toShow 2 and startIndex 0, so children
        // 0 and 1 are active; with 0 cards nothing is shown.
        int toShow = Mathf.Min(maxVisibleCards, currentTotalCards);

        foreach (var card in allCards)
        {
            card.gameObject.SetActive(false);
        }

        int startIndex = currentTotalCards - toShow;
        for (int i = startIndex; i < currentTotalCards; i++)
        {
            if (i >= 0 && i < allCards.Length)
            {
                allCards[i].gameObject.SetActive(true);
            }
        }
    }

    public int GetRemainingCards()
    {
        return currentTotalCards;
    }
}
