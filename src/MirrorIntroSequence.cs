/*
 * Runs a mirror intro. A click swaps in drawnSprite and fades a white cover. Then a button appears
 * on the instruction text's canvas, shakes until it is clicked three times and fades out. Two
 * seconds later, if finalSprite is set, the mirror shows it, the text clears, and PlayGO plays the
 * sound, shows rukaVedma, a dark screen and up to three slides, then loads gameSceneName. The
 * stages are coroutines, each starting the next. revealCoroutine tracks the current one so
 * ResetMirror can stop it and restore the start state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Collider2D))]
public class MirrorIntroSequence : MonoBehaviour
{
    [Header("Ссылки на UI (уже на сцене)")]
    [SerializeField] private TextMeshProUGUI instructionTextUI;

    [Header("Спрайты зеркала")]
    [SerializeField] private Sprite drawnSprite;
    [SerializeField] private Sprite finalSprite;

    [Header("Настройки проявления рисунка")]
    [SerializeField] private float revealDuration = 1.5f;
    [SerializeField] private AnimationCurve alphaCurve = AnimationCurve.Linear(0, 1, 1, 0);

    [Header("Кнопка")]
    [SerializeField] private GameObject catchButtonPrefab;
    [SerializeField] private float buttonFadeDuration = 0.5f;

    [Header("Тряска кнопки")]
    [SerializeField] private float shakeAmount = 10f;
    [SerializeField] private float shakeSpeed = 30f;

    [Header("Текст инструкций")]
    [SerializeField] private string initialInstruction = "Нажми на зеркало, чтобы провести ритуал призыва";
    /// <summary>
    /// {0} is filled with catchCount, so after 2 clicks the text ends in (2/3); the 3 is part of
    /// the text, not read from maxCatches.
    /// </summary>
    [SerializeField] private string catchInstruction = "Поймай кнопку! ({0}/3)";

    [Header("Интро и переход на игру")]
    [SerializeField] private Image darkScreenImage;
    [SerializeField] private Image slide1Image;
    [SerializeField] private Image slide2Image;
    [SerializeField] private Image slide3Image;
    [SerializeField] private float slideDuration = 2.5f;
    [SerializeField] private string gameSceneName = "Game";

    private SpriteRenderer spriteRenderer;
    private Sprite originalSprite;
    private GameObject coverObject;
    private SpriteRenderer coverRenderer;
    private bool revealed = false;

    /// <summary>
    /// Raised by OnCatchButtonClicked and polled each frame by CatchButtonPhase until it reaches
    /// maxCatches.
    /// </summary>
    private int catchCount = 0;
    private const int maxCatches = 3;

    private Button catchButtonInstance;
    private CanvasGroup buttonCanvasGroup;
    private RectTransform buttonRect;
    private Coroutine shakeCoroutine;
    // The cover fade, then the button phase it starts; ResetMirror stops whichever runs.
    private Coroutine revealCoroutine;

    public AudioSource violet;
    public GameObject rukaVedma;

    /// <summary>
    /// Slides are hidden first, before any check can disable the component, so they never show at
    /// startup.
    /// </summary>
    private void Start()
    {

        // Отключаем слайды
        if (darkScreenImage) darkScreenImage.gameObject.SetActive(false);
        if (slide1Image) slide1Image.gameObject.SetActive(false);
        if (slide2Image) slide2Image.gameObject.SetActive(false);
        if (slide3Image) slide3Image.gameObject.SetActive(false);

        

        // Получаем SpriteRenderer этого же объекта
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            Debug.LogError("MirrorIntroSequence: требуется SpriteRenderer на объекте!");
            enabled = false;
            return;
        }
        originalSprite = spriteRenderer.sprite;

        // Проверяем ссылку на UI-текст
        if (instructionTextUI == null)
        {
            Debug.LogError("MirrorIntroSequence: назначьте instructionTextUI в инспекторе!");
            enabled = false;
            return;
        }
        instructionTextUI.text = initialInstruction;

        // CreateButton parents the button to the instruction text's canvas, which is why that text
        // is checked before this point.
        CreateCover();                // создаёт белое прикрытие поверх зеркала
        CreateButton();
    }

    // Создание белого прикрытия
    private void CreateCover()
    {
        coverObject = new GameObject("FadeCover");
        coverObject.transform.SetParent(transform);
        coverObject.transform.localPosition = Vector3.zero;
        coverObject.transform.localRotation = Quaternion.identity;
        coverObject.transform.localScale = Vector3.one;

        coverRenderer = coverObject.AddComponent<SpriteRenderer>();
        Texture2D tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, Color.white);
        tex.Apply();
        coverRenderer.sprite = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

        coverRenderer.color = Color.white;

        coverObject.transform.localScale = transform.localScale;
        coverObject.transform.localPosition = new Vector3(0, 0, -0.01f);
    }

    // Создание кнопки (префаб или вручную)
    private void CreateButton()
    {
        if (catchButtonPrefab != null)
        {
            // Created under the instruction text's canvas so it is laid out and drawn as UI.
            GameObject buttonObj = Instantiate(catchButtonPrefab, instructionTextUI.canvas.transform);
            catchButtonInstance = buttonObj.GetComponent<Button>();
            if (catchButtonInstance == null)
            {
                Debug.LogError("MirrorIntroSequence: catchButtonPrefab должен содержать компонент Button!");
                Destroy(buttonObj);
                return;
            }
            buttonCanvasGroup = buttonObj.GetComponent<CanvasGroup>();
            if (buttonCanvasGroup == null) buttonCanvasGroup = buttonObj.AddComponent<CanvasGroup>();
            buttonRect = buttonObj.GetComponent<RectTransform>();
        }
        else
        {
            // Used when no prefab is set: a red Image with a Button and a centered child label in
            // the built-in Arial font, both 100 by 40. Passing false to SetParent keeps local
            // values, so the size holds under the canvas.
            GameObject btnObj = new GameObject("CatchButton");
            btnObj.transform.SetParent(instructionTextUI.canvas.transform, false);
            Image img = btnObj.AddComponent<Image>();
            img.color = Color.red;
            Button btn = btnObj.AddComponent<Button>();
            // Gives the button an Image to tint on hover and press.
            btn.targetGraphic = img;

            GameObject textObj = new GameObject("Text");
            textObj.transform.SetParent(btnObj.transform, false);
            Text btnText = textObj.AddComponent<Text>();
            btnText.text = "ЖМИ";
            btnText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            btnText.fontSize = 24;
            btnText.alignment = TextAnchor.MiddleCenter;
            btnText.color = Color.white;
            textObj.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 40);

            buttonRect = btnObj.GetComponent<RectTransform>();
            buttonRect.sizeDelta = new Vector2(100, 40);
            catchButtonInstance = btn;
            buttonCanvasGroup = btnObj.AddComponent<CanvasGroup>();
        }

        catchButtonInstance.onClick.AddListener(OnCatchButtonClicked);
        // Starts hidden at zero alpha so FadeButton(1f) in CatchButtonPhase fades it in from
        // nothing.
        buttonCanvasGroup.alpha = 0f;
        catchButtonInstance.gameObject.SetActive(false);
    }

    // Реакция на клик по зеркалу
    private void OnMouseDown()
    {
        // One reveal per start; later clicks are ignored until ResetMirror clears revealed.
        if (!revealed && drawnSprite != null)
        {
            spriteRenderer.sprite = drawnSprite;
            revealed = true;
            revealCoroutine = StartCoroutine(FadeCoverRoutine());
        }
    }

    // Плавное исчезновение прикрытия
    private IEnumerator FadeCoverRoutine()
    {
        float elapsed = 0f;
        Color coverColor = coverRenderer.color;

        while (elapsed < revealDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / revealDuration;
            float alpha = alphaCurve.Evaluate(t);
            coverColor.a = alpha;
            coverRenderer.color = coverColor;
            yield return null;
        }

        coverRenderer.color = new Color(1, 1, 1, 0);
        coverObject.SetActive(false);

        // Reusing revealCoroutine for the next stage lets ResetMirror stop the button phase as
        // well as the fade.
        revealCoroutine = StartCoroutine(CatchButtonPhase());
    }

    // Фаза с кнопкой (появление, тряска, трижды поймали)
    private IEnumerator CatchButtonPhase()
    {
        instructionTextUI.text = string.Format(catchInstruction, 0);
        yield return new WaitForSeconds(0.5f);

        // Centre anchors with zero offset put the button in the middle of the canvas, and
        // ShakeButton uses that spot as its rest point.
        buttonRect.anchorMin = new Vector2(0.5f, 0.5f);
        buttonRect.anchorMax = new Vector2(0.5f, 0.5f);
        buttonRect.anchoredPosition = Vector2.zero;

        catchButtonInstance.gameObject.SetActive(true);
        yield return StartCoroutine(FadeButton(1f));

        // The shake runs on its own while this loop waits a frame at a time for the clicks.
        shakeCoroutine = StartCoroutine(ShakeButton());
        while (catchCount < maxCatches)
            yield return null;

        if (shakeCoroutine != null) { StopCoroutine(shakeCoroutine); shakeCoroutine = null; }
        // The last shake step leaves an offset, so the button is re-centred before it fades out.
        buttonRect.anchoredPosition = Vector2.zero;

        yield return StartCoroutine(FadeButton(0f));
        catchButtonInstance.gameObject.SetActive(false);

        yield return new WaitForSeconds(2f);

        // Without finalSprite the sequence ends here, with no slides and no scene change.
        if (finalSprite != null)
        {
            StartCoroutine(PlayGO());
            spriteRenderer.sprite = finalSprite;
            instructionTextUI.text = "";
        }
    }

    // Тряска кнопки
    private IEnumerator ShakeButton()
    {
        // Offsets are drawn around this fixed point each step, so the button jitters without
        // drifting. Each axis gets a value within plus or minus shakeAmount, resampled every
        // 1/shakeSpeed seconds; with 30 that is about every 0.033 s.
        Vector2 originalPos = buttonRect.anchoredPosition;
        while (true)
        {
            float offsetX = UnityEngine.Random.Range(-shakeAmount, shakeAmount);
            float offsetY = UnityEngine.Random.Range(-shakeAmount, shakeAmount);
            buttonRect.anchoredPosition = originalPos + new Vector2(offsetX, offsetY);
            yield return new WaitForSeconds(1f / shakeSpeed);
        }
    }

    // Плавное появление/исчезновение кнопки
    private IEnumerator FadeButton(float targetAlpha)
    {
        if (buttonCanvasGroup == null) yield break;
        // Starts from the current alpha, so the same routine fades in (0 to 1) and out (1 to 0)
        // over buttonFadeDuration.
        float startAlpha = buttonCanvasGroup.alpha;
        float elapsed = 0f;
        while (elapsed < buttonFadeDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / buttonFadeDuration;
            buttonCanvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
            yield return null;
        }
        buttonCanvasGroup.alpha = targetAlpha;
    }

    // Вызывается при каждом нажатии на кнопку (3 раза)
    private void OnCatchButtonClicked()
    {
        catchCount++;
        instructionTextUI.text = string.Format(catchInstruction, catchCount);
    }

    // Сброс зеркала к начальному состоянию
    public void ResetMirror()
    {
        if (originalSprite != null) spriteRenderer.sprite = originalSprite;
        revealed = false;
        // Stopping the current stage keeps a running fade from hiding the cover again and keeps
        // the button phase from showing the button.
        if (revealCoroutine != null) { StopCoroutine(revealCoroutine); revealCoroutine = null; }
        coverObject.SetActive(true);
        coverRenderer.color = Color.white;
        catchCount = 0;
        if (catchButtonInstance != null)
        {
            if (shakeCoroutine != null) { StopCoroutine(shakeCoroutine); shakeCoroutine = null; }
            catchButtonInstance.gameObject.SetActive(false);
            if (buttonCanvasGroup) buttonCanvasGroup.alpha = 0f;
            buttonRect.anchoredPosition = Vector2.zero;
        }
        instructionTextUI.text = initialInstruction;
    }

    private IEnumerator PlayGO()
    {
        if (violet != null)
        {
            violet.Play();
        }
        // With every slide assigned and default timings: 1 s, rukaVedma appears, 0.9 s, dark
        // screen, one frame, three slides of 2.5 s each, then 0.5 s before the load, about 9.9 s
        // after the sound starts.
        yield return new WaitForSeconds(1f);
        rukaVedma.SetActive(true);
        yield return new WaitForSeconds(0.9f);
        if (darkScreenImage != null)
        {
            darkScreenImage.gameObject.SetActive(true);
            // One frame lets the dark screen draw before the first slide appears.
            yield return null;
        }

        // An unassigned slide is skipped without any wait.
        if (slide1Image != null)
        {
            slide1Image.gameObject.SetActive(true);
            yield return new WaitForSeconds(slideDuration);
            slide1Image.gameObject.SetActive(false);
        }

        if (slide2Image != null)
        {
            slide2Image.gameObject.SetActive(true);
            yield return new WaitForSeconds(slideDuration);
            slide2Image.gameObject.SetActive(false);
        }

        if (slide3Image != null)
        {
            slide3Image.gameObject.SetActive(true);
            yield return new WaitForSeconds(slideDuration);
            slide3Image.gameObject.SetActive(false);
        }

        yield return new WaitForSeconds(0.5f);
        // Loading by name needs the scene to be included in the build settings.
        SceneManager.LoadScene(gameSceneName);
    }

}
