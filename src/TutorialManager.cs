/*
 * Fades a full-screen overlay image from opaque to transparent over fadeDuration when the scene
 * starts, then hides the overlay and shows the tutorial panel, which the start button closes.
 * Every referenced UI element is optional and skipped when unassigned; with no overlay the panel
 * appears at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : MonoBehaviour
{
    [Header("Настройки анимации")]
    [SerializeField] private float fadeDuration = 2.0f;
    
    [Header("UI Элементы")]
    [SerializeField] private Image darkOverlay;
    [SerializeField] private GameObject tutorialPanel;
    [SerializeField] private Button startButton;

    void Start()
    {
        if (darkOverlay != null)
        {
            // The overlay is forced opaque before the fade, so the sequence begins fully covered
            // whatever alpha the scene set.
            Color c = darkOverlay.color;
            c.a = 1f;
            darkOverlay.color = c;
            darkOverlay.gameObject.SetActive(true);
        }

        if (tutorialPanel != null)
        {
            // The panel stays hidden until the fade has finished.
            tutorialPanel.SetActive(false);
        }

        if (startButton != null)
        {
            startButton.onClick.AddListener(OnStartClicked);
        }
        
        StartCoroutine(ShowTutorialSequence());
    }

    private IEnumerator ShowTutorialSequence()
    {
        if (darkOverlay != null)
        {
            float elapsed = 0f;
            Color color = darkOverlay.color;
            
            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / fadeDuration;
                // Example: fadeDuration 2 and elapsed 0.5 give t 0.25 and alpha 0.75.
                color.a = Mathf.Lerp(1f, 0f, t);
                darkOverlay.color = color;
                yield return null;
            }
            
            // The loop ends on the first frame past fadeDuration; this sets the exact final alpha
            // before the overlay is deactivated.
            color.a = 0f;
            darkOverlay.color = color;
            darkOverlay.gameObject.SetActive(false);
        }

        if (tutorialPanel != null)
        {
            tutorialPanel.SetActive(true);
        }
    }

    private void OnStartClicked()
    {
        if (tutorialPanel != null)
        {
            tutorialPanel.SetActive(false);
        }
    }
}
