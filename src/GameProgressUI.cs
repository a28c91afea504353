/*
 * Keeps a lives slider and a collected-pairs label in step with the GameManager. Start sets the
 * slider range and both starting values, then subscribes to the lives and pairs events. Each lives
 * change animates the slider toward the new count, and each pairs change rewrites the label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class GameProgressUI : MonoBehaviour
{
    [Header("UI Элементы")]
    [SerializeField] private Slider livesSlider;                         // слайдер жизней
    [SerializeField] private TextMeshProUGUI pairsProgressText;          // текст "собрано / всего"
    [SerializeField] private float livesChangeSpeed = 0.5f;              // скорость изменения слайдера

    private GameManager gm;
    private Coroutine livesCoroutine;

    private void Start()
    {
        gm = FindObjectOfType<GameManager>();
        if (gm == null)
        {
            Debug.LogError("GameProgressUI: GameManager не найден на сцене!");
            // Disabling here also skips the subscriptions, so OnDestroy has nothing to remove.
            enabled = false;
            return;
        }

        // Настройка слайдера жизней
        if (livesSlider != null)
        {
            livesSlider.minValue = 0;
            livesSlider.maxValue = gm.maxLives;
            // Not whole numbers, so AnimateLives can glide between counts.
            livesSlider.wholeNumbers = false;
            livesSlider.value = gm.Lives;
        }

        // Начальное обновление текста пар
        if (pairsProgressText != null)
            pairsProgressText.text = $"{gm.CollectedPairsCount}/{GameManager.TotalPairsToWin}";

        // Подписки на события
        gm.OnLivesChanged += OnLivesChanged;
        gm.OnPairsProgressChanged += OnPairsProgressChanged;

    }

    private void OnLivesChanged(int newLives)
    {
        // A new change stops the running glide, and the next one starts from wherever the slider
        // stopped, so quick changes never snap back.
        if (livesCoroutine != null)
            StopCoroutine(livesCoroutine);
        livesCoroutine = StartCoroutine(AnimateLives(newLives));
    }

    private IEnumerator AnimateLives(int targetLives)
    {
        if (livesSlider == null) yield break;

        float startValue = livesSlider.value;
        float targetValue = targetLives;
        // livesChangeSpeed is used as a duration in seconds: with 0.5, going from 3 to 2 reaches
        // 2.5 after about 0.25 s. Lerp clamps t, so the final frame's overshoot stays at the
        // target, and a value of 0 or less skips the loop and sets the target at once.
        float elapsed = 0f;

        // Плавная интерполяция слайдера
        while (elapsed < livesChangeSpeed)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / livesChangeSpeed;
            livesSlider.value = Mathf.Lerp(startValue, targetValue, t);
            yield return null;
        }
        livesSlider.value = targetValue;


    }

    private void OnPairsProgressChanged(int collected, int total)
    {
        if (pairsProgressText != null)
            pairsProgressText.text = $"{collected} / {total}";
    }

    private void OnDestroy()
    {
        if (gm != null)
        {
            gm.OnLivesChanged -= OnLivesChanged;
            gm.OnPairsProgressChanged -= OnPairsProgressChanged;
        }
    }
}
