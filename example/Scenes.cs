/*
 * Builds the object trees of the "Intro" and "Game" scenes and registers each builder with Host,
 * which calls it only when a load request is processed at the end of a frame. Host holds back
 * Awake and OnEnable until the builder returns. Each builder creates objects through small helpers
 * that make placeholder sprites, sprite objects, canvas children and buttons. It then wires the
 * scripts' fields: private serialized ones by reflection through Set, public ones by plain
 * assignment. Objects built inactive get no Awake or OnEnable until something activates them.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What Unity's scene files would hold: the objects of "Intro" and "Game" with their components and
/// field values, set as Unity's loader sets them. Art is blank placeholders named for what they show.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // The names must match those passed to SceneManager.LoadScene; registering a name again
        // replaces its builder.
        Host.RegisterScene("Intro", BuildIntro);
        Host.RegisterScene("Game", BuildGame);
    }

    private static void BuildIntro()
    {
        Camera();
        Transform canvas = Canvas();
        TextMeshProUGUI instruction = Ui<TextMeshProUGUI>("Instruction", canvas, 0, 400);
        Image dark = Ui<Image>("DarkScreen", canvas, 0, 0);
        dark.color = new Color(0, 0, 0, 1);

        GameObject mirror = Sprite("Mirror", null, "mirror", 0, 0);
        // The Collider2D lets Host.Pointer send the down, drag and up mouse messages to the
        // mirror's scripts; without it only pointer handlers would reach them.
        mirror.AddComponent<Collider2D>();
        GameObject hand = Sprite("WitchHand", null, "witch hand", 2, -1);
        // Built inactive, so the hand gets no Awake or OnEnable at load and is skipped by Update
        // and Dump until a script activates it through rukaVedma.
        hand.SetActive(false);
        MirrorIntroSequence intro = mirror.AddComponent<MirrorIntroSequence>();
        // Set finds the field by its exact name; a name that matches no field makes GetField
        // return null, and the SetValue call then throws out of the scene load.
        Set(intro, "instructionTextUI", instruction);
        Set(intro, "drawnSprite", Placeholder("mirror drawn"));
        Set(intro, "finalSprite", Placeholder("mirror final"));
        Set(intro, "darkScreenImage", dark);
        // Three slides, Slide1 to Slide3, each stored into the field slide1Image, slide2Image or
        // slide3Image that matches its number.
        for (int i = 1; i <= 3; i++)
        {
            Image slide = Ui<Image>("Slide" + i, canvas, 0, 0);
            slide.sprite = Placeholder("slide " + i);
            Set(intro, $"slide{i}Image", slide);
        }
        intro.violet = new GameObject("VioletSound").AddComponent<AudioSource>();
        intro.rukaVedma = hand;

        GameObject small = Sprite("SmallMirror", null, "small mirror", 6, 0);
        small.AddComponent<Collider2D>();
        Set(small.AddComponent<MirrorClickDraw>(), "drawnSprite", Placeholder("small mirror drawn"));

        GameObject scratch = new GameObject("Scratch");
        scratch.transform.localPosition = new Vector3(-6, 0, 0);
        // Scratch carries no renderer of its own, only the collider that takes the mouse and the
        // ScratchReveal script; the mask and the drawing are its children at its position.
        scratch.AddComponent<Collider2D>();
        ScratchReveal reveal = scratch.AddComponent<ScratchReveal>();
        GameObject mask = new GameObject("Mask");
        mask.transform.SetParent(scratch.transform, false);
        Set(reveal, "mask", mask.AddComponent<SpriteMask>());
        // A size of 128 gives the drawing a 128 by 128 pixel texture instead of the default 100.
        Set(reveal, "drawingRenderer", Sprite("Drawing", scratch.transform, "drawing", 0, 0, 128).GetComponent<SpriteRenderer>());
    }

    private static void BuildGame()
    {
        Camera();
        // First, so its Start deals before the progress UI reads the lives.
        GameObject managers = new GameObject("GameManager");
        GameManager gm = managers.AddComponent<GameManager>();
        UIManager ui = managers.AddComponent<UIManager>();
        Transform canvas = Canvas();
        Transform prefabs = new GameObject("Prefabs").transform;
        // Deactivating the Prefabs root keeps the templates below it asleep, with no Awake, Start
        // or Update. Host.Clone copies each object's own active flag, so a copy made under an
        // active parent is woken at once.
        prefabs.gameObject.SetActive(false);

        GameObject card = Ui<Image>("Card", prefabs, 0, 0).gameObject;
        ((RectTransform)card.transform).sizeDelta = new Vector2(100, 150);
        GameObject frame = Ui<Image>("Frame", card.transform, 0, 0).gameObject;
        frame.SetActive(false);
        CardUI cardUI = card.AddComponent<CardUI>();
        Set(cardUI, "cardImage", card.GetComponent<Image>());
        Set(cardUI, "highlightFrame", frame);
        cardUI.cardTick = card.AddComponent<AudioSource>();
        GameObject sceneCard = Sprite("SceneCard", prefabs, "card back", 0, 0);
        sceneCard.AddComponent<Collider2D>();
        sceneCard.AddComponent<SceneCard>();

        Sprite back = Placeholder("card back");
        GameObject deck = new GameObject("Deck");
        deck.transform.localPosition = new Vector3(-6, 0, 0);
        Transform deckRoot = new GameObject("Cards").transform;
        deckRoot.SetParent(deck.transform, false);
        // Twenty-five card backs stacked 0.02 units apart upward, from y 0 for the first to 0.48
        // for the last, all hanging from the deckRoot handed to DeckVisual.
        for (int i = 0; i < 25; i++)
        {
            Sprite("Card", deckRoot, "card back", 0, i * 0.02f);
        }
        DeckVisual deckVisual = deck.AddComponent<DeckVisual>();
        Set(deckVisual, "deckRoot", deckRoot);
        // A null sprite name gives an object with no SpriteRenderer, so the two targets are bare
        // positions: one below at y -4, one above at y 3.
        Set(deckVisual, "playerTarget", Sprite("PlayerTarget", null, null, 0, -4).transform);
        Set(deckVisual, "aiTarget", Sprite("WitchTarget", null, null, 0, 3).transform);

        GameObject witch = Sprite("Witch", null, "witch", 0, 3.5f);
        Transform table = new GameObject("WitchTable").transform;
        // The witch's hand and the WitchCards holder are children of this table, so their local
        // positions are relative to y 2.
        table.localPosition = new Vector3(0, 2, 0);
        GameObject witchHand = Sprite("WitchHand", table, "witch hand", 0, 0);
        AIVisualHand witchCards = new GameObject("WitchCards").AddComponent<AIVisualHand>();
        witchCards.transform.SetParent(table, false);
        Set(witchCards, "sceneCardPrefab", sceneCard);
        Set(witchCards, "cardBackSprite", back);
        Set(witchCards, "handFollower", witchHand.AddComponent<HandFollower>());

        GameObject lantern = Sprite("Lantern", null, "lantern", 0, -2);
        FollowMouseX follow = lantern.AddComponent<FollowMouseX>();
        // The f suffix matters: SetValue with a boxed double on a float field throws instead of
        // converting.
        Set(follow, "minX", -6f);
        Set(follow, "maxX", 6f);

        // Canvas children are placed in pixels from the canvas middle; the two hand panels sit 400
        // below and above it.
        Transform playerHand = Ui<Image>("PlayerHand", canvas, 0, -400).transform;
        Transform witchPanel = Ui<Image>("WitchHandPanel", canvas, 0, 400).transform;
        Button endTurn = Button("EndTurn", canvas, "Конец хода", 700, -400);
        TextMeshProUGUI info = Ui<TextMeshProUGUI>("Info", canvas, 0, -200);
        TextMeshProUGUI deckCount = Ui<TextMeshProUGUI>("DeckCount", canvas, -700, 0);
        Transform progress = Ui<Image>("Progress", canvas, -700, 400).transform;
        GameProgressUI progressUI = progress.gameObject.AddComponent<GameProgressUI>();
        Set(progressUI, "livesSlider", Ui<Slider>("Lives", progress, 0, 0));
        Set(progressUI, "pairsProgressText", Ui<TextMeshProUGUI>("Pairs", progress, 0, -50));
        GameObject screamer = Ui<Image>("Screamer", canvas, 0, 0).gameObject;
        screamer.GetComponent<Image>().sprite = Placeholder("screamer");
        // The screamer, the restart button and the exit button start hidden and are handed to the
        // GameManager below.
        screamer.SetActive(false);
        Button restart = Button("RestartPanel", canvas, "Заново", 0, 0);
        restart.gameObject.SetActive(false);
        Button exit = Button("ExitButton", canvas, "Выход", 0, 0);
        exit.gameObject.SetActive(false);

        Transform tutorial = Ui<Image>("Tutorial", canvas, 0, 0).transform;
        TutorialManager tutorialManager = tutorial.gameObject.AddComponent<TutorialManager>();
        Image overlay = Ui<Image>("Overlay", tutorial, 0, 0);
        overlay.color = new Color(0, 0, 0, 1);
        GameObject panel = Ui<Image>("Panel", tutorial, 0, 0).gameObject;
        Set(tutorialManager, "darkOverlay", overlay);
        Set(tutorialManager, "tutorialPanel", panel);
        Set(tutorialManager, "startButton", Button("Start", panel.transform, "Начать", 0, -200));

        // These public fields are assigned after all objects exist, since several point at objects
        // built above. Awake and Start still see them, because no script message runs before the
        // builder returns.
        gm.deckVisual = deckVisual;
        gm.PlayPairSound = Sound("PairSound");
        gm.SmehVedmiSound = Sound("WitchLaugh");
        gm.TasovkaCard = Sound("Shuffle");
        gm.VedmaLoseSong = Sound("WitchLoseSong");
        gm.restartPanel = restart.gameObject;
        gm.exitButton = exit.gameObject;
        gm.flameSvech = Sprite("CandleFlame", null, "candle flame", 4, 1);
        gm.VedmaScreemer = screamer;
        gm.FonSound = Sound("BackgroundMusic").gameObject;
        gm.vedmaAi = witch;
        gm.rukaVedmaAi = witchHand;
        // The restart button's click list in the inspector: it undoes what FinalLose hid and showed.
        restart.onClick.AddListener(() =>
        {
            screamer.SetActive(false);
            gm.flameSvech.SetActive(true);
            gm.FonSound.SetActive(true);
            witch.SetActive(true);
            witchHand.SetActive(true);
            // StartNewSession runs after everything is shown again and before the restart button
            // hides itself.
            gm.StartNewSession();
            restart.gameObject.SetActive(false);
        });

        ui.playerHandPanel = playerHand;
        ui.aiHandPanel = witchPanel;
        ui.cardPrefab = card;
        ui.endTurnButton = endTurn;
        ui.infoText = info;
        ui.deckCountText = deckCount;
        // Twelve placeholder names; entry i goes to rankSprites[i], an array UIManager must
        // already hold with at least twelve slots, or the loop throws.
        string[] ranks = { "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "K", "T" };
        for (int i = 0; i < ranks.Length; i++)
        {
            ui.rankSprites[i] = Placeholder(ranks[i]);
        }
        ui.cardBackSprite = back;
        ui.spadeQueenSprite = Placeholder("♠Q");
    }

    // Sets a field as the scene loader does, [SerializeField] private ones included.
    private static void Set(object target, string field, object value)
    {
        // GetField with NonPublic does not reach private fields declared in a base class, so a
        // private field is only found when the target's own class declares it.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static Sprite Placeholder(string name, int size = 100)
    {
        // A fresh texture of size by size pixels, with a sprite over all of it pivoted at its
        // centre; the name is what Dump prints for the sprite.
        Texture2D texture = new Texture2D(size, size);
        Sprite sprite = UnityEngine.Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    private static void Camera()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.transform.localPosition = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
    }

    private static Transform Canvas()
    {
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        return canvas.transform;
    }

    private static GameObject Sprite(string name, Transform parent, string sprite, float x, float y, int size = 100)
    {
        GameObject go = new GameObject(name);
        // Parenting comes first so the position is local to the parent; a null parent leaves the
        // object a root.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        if (sprite != null) go.AddComponent<SpriteRenderer>().sprite = Placeholder(sprite, size);
        return go;
    }

    private static T Ui<T>(string name, Transform parent, float x, float y) where T : Component
    {
        GameObject go = new GameObject(name);
        T component = go.AddComponent<T>();
        // When adding T left the object without a RectTransform, an Image is added as well. This
        // happens before parenting, so the position set next is local to the parent.
        if (!(go.transform is RectTransform)) go.AddComponent<Image>();
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return component;
    }

    private static Button Button(string name, Transform parent, string label, float x, float y)
    {
        Button button = Ui<Image>(name, parent, x, y).gameObject.AddComponent<Button>();
        Ui<TextMeshProUGUI>("Label", button.transform, 0, 0).text = label;
        return button;
    }

    private static AudioSource Sound(string name) => new GameObject(name).AddComponent<AudioSource>();
}
