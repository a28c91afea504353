/*
 * Shows the AI opponent's hand as face-down cards and lets the player pick one to steal. Each time
 * the GameManager reports a hand change, UpdateHand destroys the old cards and builds one per
 * entry in the AI hand. It then lays them out as a tilted fan, refreshes clickability and points
 * the optional HandFollower at one card. Phase changes only refresh clickability, and a click is
 * turned back into a list index for the steal.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIVisualHand : MonoBehaviour
{
    [Header("Карты")]
    [SerializeField] private GameObject sceneCardPrefab;
    [SerializeField] private Sprite cardBackSprite;

    [Header("Раскладка")]
    [SerializeField] private float cardSpacing = 1.5f;   // расстояние между картами
    [SerializeField] private bool centerHand = true;     // центрировать колоду
    [SerializeField] private float maxTiltAngle = 8f; // максимальный наклон края

    [Header("Следование руки (необязательно)")]
    [SerializeField] private HandFollower handFollower;
    [SerializeField] private int followCardIndex = -1; // -1 = последняя карта, 0 = первая, иначе индекс

    /// <summary>
    /// Rebuilt from scratch on each hand change; a card's position here is the index passed to
    /// PlayerStealSelectedCard.
    /// </summary>
    private List<SceneCard> cards = new List<SceneCard>();
    private GameManager gm;

    private void Start()
    {
        gm = FindObjectOfType<GameManager>();
        // Without the GameManager nothing gets subscribed, so this hand is never drawn.
        if (gm == null)
        {
            Debug.LogError("AIVisualHand: GameManager не найден!");
            return;
        }

        // Автоматически находим HandFollower на этом объекте, если не назначен
        if (handFollower == null)
            handFollower = GetComponent<HandFollower>();

        gm.OnHandsChanged += UpdateHand;
        gm.OnPhaseChanged += OnPhaseChanged;
    }

    /// <summary>
    /// Destroy removes old objects only at the end of the frame, but clearing the list at once
    /// keeps them out of layout and click lookup.
    /// </summary>
    private void UpdateHand()
    {
        // Очищаем старые карты
        foreach (SceneCard card in cards)
            Destroy(card.gameObject);
        cards.Clear();

        // Создаём новые карты (рубашки)
        for (int i = 0; i < gm.aiHand.Count; i++)
        {
            GameObject obj = Instantiate(sceneCardPrefab, transform);
            SceneCard sc = obj.GetComponent<SceneCard>();

            if (sc == null)
            {
                Debug.LogError("SceneCard компонент не найден на префабе!");
                Destroy(obj);
                continue;
            }

            sc.Setup(OnCardClicked);
            SpriteRenderer sr = obj.GetComponent<SpriteRenderer>();
            if (sr != null)
                sr.sprite = cardBackSprite;

            cards.Add(sc);
        }

        // Layout has to run before UpdateHandFollower, which reads a card's new local position.
        ArrangeCards();
        EnableInteractionIfNeeded();
        UpdateHandFollower();
    }

    // Раскладывает карты горизонтально с центровкой и наклоном к краям
    private void ArrangeCards()
    {
        int count = cards.Count;
        if (count == 0) return;

        // Полная ширина колоды
        float totalWidth = (count - 1) * cardSpacing;
        float startX = centerHand ? -totalWidth / 2f : 0f;

        // Example with 4 cards, spacing 1.5 and centering: width 4.5 gives x = -2.25, -0.75, 0.75,
        // 2.25, and t = 0, 1/3, 2/3, 1 gives tilts of 8, about 2.67, about -2.67 and -8 degrees. A
        // single card sits at x 0 with no tilt.
        for (int i = 0; i < count; i++)
        {
            Transform cardTransform = cards[i].transform;
            float posX = startX + i * cardSpacing;
            cardTransform.localPosition = new Vector3(posX, 0f, 0f);

            // Нормализуем индекс к диапазону [0; 1], где 0 = левая карта (край), 1 = правая карта (другой край)
            float t = count > 1 ? (float)i / (count - 1) : 0.5f;
            // Интерполируем угол: левый край = +maxTiltAngle, правый = -maxTiltAngle
            float zRotation = Mathf.Lerp(maxTiltAngle, -maxTiltAngle, t);
            cardTransform.localRotation = Quaternion.Euler(0f, 0f, zRotation);
        }

        // Порядок в иерархии: центральные карты после крайних
        for (int i = 0; i < count; i++)
        {
            // For 5 cards the requested sibling indices are 2, 3, 4, 3, 2; they are applied one
            // after another, so each call shifts cards placed earlier.
            float distFromCenter = Mathf.Abs(i - (count - 1) / 2f);
            cards[i].transform.SetSiblingIndex(count - 1 - Mathf.RoundToInt(distFromCenter));
        }
    }

    private void UpdateHandFollower()
    {
        if (handFollower == null)
            return;

        if (cards.Count == 0)
        {
            handFollower.ClearTarget();
            return;
        }

        // Выбираем карту-ориентир: по индексу или по умолчанию последнюю
        int targetIndex = followCardIndex;
        // Any negative index, or one past the end, falls back to the last card; e.g. index 7 with
        // 3 cards follows card 2.
        if (targetIndex < 0)
            targetIndex = cards.Count - 1;
        else if (targetIndex >= cards.Count)
            targetIndex = cards.Count - 1;

        Vector3 targetLocalPos = cards[targetIndex].transform.localPosition;
        handFollower.SetTargetPosition(targetLocalPos);
    }

    private void OnPhaseChanged()
    {
        EnableInteractionIfNeeded();
    }

    private void EnableInteractionIfNeeded()
    {
        // Cards are clickable only on the player's turn, when HasPairInHand finds no pair in the
        // player's own hand, and while the AI still holds cards.
        bool canSelect = (gm.CurrentPhase == GameManager.GamePhase.PlayerTurn)
                         && !gm.HasPairInHand(gm.playerHand)
                         && gm.aiHand.Count > 0;

        foreach (SceneCard card in cards)
            card.SetInteractable(canSelect);
    }

    private void OnCardClicked(SceneCard card)
    {
        // A card that is no longer in the list gives -1 and the click is ignored.
        int index = cards.IndexOf(card);
        if (index >= 0)
            gm.PlayerStealSelectedCard(index);
    }

    private void OnDestroy()
    {
        if (gm != null)
        {
            gm.OnHandsChanged -= UpdateHand;
            gm.OnPhaseChanged -= OnPhaseChanged;
        }
    }
}
