/*
 * Builds and drives the level select screen. Start creates one 1920-unit-wide panel per level
 * pack, plus the info panel, all parented to a mother panel, and paging slides that mother panel
 * along x with a DOTween move. Update plays the intro transition once, rebuilds the level buttons
 * when the save game timestamp changes, and quits on Escape. The event system is switched off
 * during the intro, during each slide and after a level is picked, and only the tween and
 * transition callbacks switch it back on. When a just-completed level leads into another pack,
 * OnTransitionInDone slides to the next panel and plays a pack-opening effect.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
    // Layout control
    public int hSpace;
    /// <summary>
    /// hSpace and vSpace are the gaps between level buttons in panel units, and buttonStartY is the
    /// y of the top row. The pack title sits 160 units above that row.
    /// </summary>
    public int vSpace;
    public int buttonStartY;
    /// <summary>
    /// Button prefabs, picked per level by ButtonForLevelAvailability.
    /// </summary>
    public RectTransform unavailableBtn;
    public RectTransform availableBtn;
    public RectTransform silverBtn;
    public RectTransform goldBtn;
    /// <summary>
    /// One prefab serves both as the mother panel and as each pack panel.
    /// </summary>
    public RectTransform panel;
    /// <summary>
    /// Spawned on the revealed next-pack button during the pack-up animation.
    /// </summary>
    public Transform openPack;
    /// <summary>
    /// Prefab for each panel's "PACK - n" title.
    /// </summary>
    public RectTransform packNumber;

    // State control
    private GameObject next;
    /// <summary>
    /// The next and previous arrows are looked up by name in Start, and UpdateNextAndPreviousBtns
    /// shows them only while no slide is running.
    /// </summary>
    private GameObject previous;

    private RectTransform motherPanel;
    /// <summary>
    /// Index i in this list is page i of the slider. The info panel is appended last, after all
    /// pack panels.
    /// </summary>
    private List<RectTransform> panels;
    private EventSystem eventSystem;
    /// <summary>
    /// During the pack-up animation, the real first button of the next pack is hidden and a copy
    /// built from the unavailable prefab stands in its place until OpenLevelOneAfterLevelPackUp
    /// swaps them back.
    /// </summary>
    private RectTransform nextLevelPackBtn;
    private RectTransform fakeNextLevelPackBtn;
    private GameObject options;
    /// <summary>
    /// Compared against GameManager's timestamp in every Update to detect save game changes.
    /// </summary>
    private DateTime savegameLastModified;

    /// <summary>
    /// True from the start of a slide tween until its callback runs; it blocks new slides and level
    /// clicks.
    /// </summary>
    private bool sliding;
    /// <summary>
    /// Makes the intro transition run in the first Update only.
    /// </summary>
    private bool introSequencePlayed;

    private void Awake()
    {
        // Without a PreGame instance, the PreGame scene is loaded instead.
        if (PreGame.Instance == null)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("PreGame");
        }
    }

    void Start()
    {
        eventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        eventSystem.enabled = false; // Do not handle clicks while intro sequence is in effect

        sliding = false;

        // The timestamp is taken here so the first Update does not rebuild buttons that were just
        // created.
        GameManager.Instance.SaveSceneOpened(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        savegameLastModified = GameManager.Instance.GetLastModified();

        List<string> packIds = GameManager.Instance.GetPackIds();
        int lastPackIndex = packIds.FindIndex(x => x.Equals(SceneShare.packId));
        // FindIndex gives -1 when SceneShare.packId matches no pack, and that falls back to the
        // first panel.
        lastPackIndex = lastPackIndex < 0 ? 0 : lastPackIndex;

        // Create a motherpanel whitch contains all the sliding menu panels.
        // Panels are placed next to each other adjecent the motherpanel.
        // Sliding works by moving the motherpanel along the x axis.
        // The focused panel is the active panel, the only interactive one.
        motherPanel = Instantiate<RectTransform>(panel);
        motherPanel.SetParent(transform);
        motherPanel.localScale = Vector3.one;
        // Offsetting the mother panel by -index * 1920 shows the last played pack: index 2 gives x
        // = -3840.
        motherPanel.localPosition = new Vector3(-lastPackIndex * 1920, 0, 0);
        motherPanel.SetSiblingIndex(4);

        panels = new List<RectTransform>();

        // Create a panel for each y available level pack
        for (int count = packIds.Count, i = 0; i < count; i++)
        {
            string packId = packIds[i];

            // Create a panel
            RectTransform newPanel = Instantiate<RectTransform>(panel);
            panels.Add(newPanel);
            newPanel.SetParent(motherPanel);
            newPanel.localScale = Vector3.one;
            // Panel i sits at x = 1920 * i inside the mother panel, so a mother x of -1920 * i
            // brings it into view.
            newPanel.localPosition = new Vector3(1920 * i, 0, 0);
            newPanel.name = packId + "_panel";

            // Add a pack title
            RectTransform title = Instantiate<RectTransform>(packNumber);
            title.SetParent(newPanel);
            title.localScale = Vector3.one;
            title.localPosition = new Vector3(0f, buttonStartY + 160f);
            // Titles count from 1 while pack indices count from 0.
            title.GetComponentInChildren<Text>().text = "PACK - " + (i + 1);

            // Add all the level buttons to the panel
            AddButtonsToPanel(packId, newPanel);
        }

        SetUpTouchControls();

        next = GameObject.Find("Next");
        previous = GameObject.Find("Previous");

        // Put the info panel on the motherpanel aswell
        RectTransform infoPanel = GameObject.Find("MenuInfoPanel").GetComponent<RectTransform>();
        infoPanel.SetParent(motherPanel);
        infoPanel.localScale = Vector3.one;
        // The info panel becomes the final page, one width past the last pack panel.
        infoPanel.localPosition = new Vector3(1920 * panels.Count, 0, 0);
        panels.Add(infoPanel);

        //Mute button start invalid
        var muteBtn = GameObject.Find("Mute");
        muteBtn.SetActive(false);

        // Shows only the arrows that are valid for the starting panel.
        UpdateNextAndPreviousBtns();
    }

    void Update()
    {
        // Start with intro sequence animation
        if (!introSequencePlayed)
        {
            introSequencePlayed = true;

            // The transition opens from the button named after the last played level, or from the
            // world origin when no such button exists.
            var lastCompletedBtn = GameObject.Find(GameManager.Instance.GetFullLevelName(SceneShare.packId, SceneShare.level));
            Vector3 lastCompletedLevelPosition = (lastCompletedBtn != null) ? lastCompletedBtn.transform.position : Vector3.zero;

            Transition.Instance.PlayTransitionIn(lastCompletedLevelPosition, OnTransitionInDone);
        }

        // Detect a save game change and reload level buttons when a change is made 
        if (savegameLastModified != GameManager.Instance.GetLastModified())
        {
            savegameLastModified = GameManager.Instance.GetLastModified();

            // Destroy is deferred to the end of the frame, so the old buttons briefly coexist with
            // the new ones that carry the same names.
            RemoveLevelBtnsFromPanels();
            AddLevelBtnsToPanels();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    void OnTransitionInDone()
    {
        eventSystem.enabled = true; // Clicks may be handled again

        Sounds.Instance.playMenuMusic();

        // This local next shadows the arrow field and holds the level that follows the one just
        // played.
        LevelInfo next = GameManager.Instance.GetNext(SceneShare.packId, SceneShare.level);
        LevelInfo lvlCompleted = GameManager.Instance.GetLastLevelCompleted();

        // Level pack up animation
        if (next.packId != SceneShare.packId
            && lvlCompleted.levelNr == SceneShare.level
            && lvlCompleted.packId == SceneShare.packId
            && (GameManager.Instance.GetLastLevelCompletedFirstTime() || next.packId == "the_end")
        )
        {
            // Moves one page right; OnLevelPackUpSlideDone runs when the tween ends instead of the
            // plain OnSlideDone.
            int toPanel = currentPanel() + 1;
            Slide(toPanel, OnLevelPackUpSlideDone);

            // Get the level pack btn
            GameObject lvlPackBtn = GameObject.Find(GameManager.Instance.GetFullLevelName(next.packId, next.levelNr));

            if (lvlPackBtn != null)
            {
                nextLevelPackBtn = lvlPackBtn.GetComponent<RectTransform>();
                // The real next-pack button is hidden, and a copy labelled "1" that looks
                // unavailable is placed at the same spot until the reveal.
                nextLevelPackBtn.gameObject.SetActive(false);

                // Create a new level-pack-btn for the new panel
                fakeNextLevelPackBtn = Instantiate<RectTransform>(ButtonForLevelAvailability(LevelAvailability.Unavailable));
                fakeNextLevelPackBtn.SetParent(nextLevelPackBtn.transform.parent);
                fakeNextLevelPackBtn.localScale = nextLevelPackBtn.transform.localScale;
                fakeNextLevelPackBtn.localPosition = nextLevelPackBtn.transform.localPosition;
                fakeNextLevelPackBtn.GetComponentInChildren<Text>().text = 1.ToString();
            }
        }
    }

    private void SetUpTouchControls()
    {
        TKSwipeRecognizer swipeRecognizer = new TKSwipeRecognizer(0.25f);
        swipeRecognizer.gestureRecognizedEvent += (r) =>
        {
            // A left swipe pages forward and a right swipe pages back; Slide drops any index that
            // is out of range.
            if (r.completedSwipeDirection == TKSwipeDirection.Left)
                Slide(currentPanel() + 1);
            else if (r.completedSwipeDirection == TKSwipeDirection.Right)
                Slide(currentPanel() - 1);
        };

        TouchKit.addGestureRecognizer(swipeRecognizer);
    }

    private void Slide(int toPanel)
    {
        Slide(toPanel, OnSlideDone);
    }

    private void Slide(int toPanel, TweenCallback callback)
    {
        // A request is ignored while sliding or when out of range: with three packs plus the info
        // panel, panels.Count is 4, so toPanel 4 or -1 does nothing.
        if (!sliding && toPanel >= 0 && toPanel < panels.Count)
        {
            sliding = true;

            eventSystem.enabled = false; // Don't accept any clicks during sliding

            // The 0.5 second tween snaps to whole-unit positions, and its callback is what clears
            // sliding and re-enables input.
            motherPanel.DOLocalMoveX(-toPanel * 1920, 0.5f, true).OnComplete(callback);

            // Next and previous btns are visible only when panel is in rest
            next.SetActive(false);
            previous.SetActive(false);
        }
    }

    private int currentPanel()
    {
        // Recovers the page from the mother panel offset: x = -3840 gives 3840 / 1920 = 2.
        // Mid-tween positions truncate to the page just passed.
        return (int)(-motherPanel.localPosition.x) / 1920;
    }

    private void UpdateNextAndPreviousBtns()
    {
        var currPanel = currentPanel();
        previous.SetActive(currPanel > 0);
        next.SetActive(currPanel < (panels.Count - 1));
    }

    public void OnLevelBtnClicked(Button btn, string packId, int level)
    {
        // Clicks during a slide are ignored, and gesture recognizers are removed so that a swipe
        // cannot move panels during the outgoing transition.
        if (!sliding)
        {
            // Clear all gestures
            TouchKit.removeAllGestureRecognizers();

            // Animate level selection and then load level
            SceneShare.packId = packId;
            // SceneShare carries the chosen pack and level into the Game scene, which GoToGame
            // loads once the transition ends.
            SceneShare.level = level;
            Transition.Instance.PlayTransitionOut(btn.transform.position, GoToGame);
            Sounds.Instance.FadeMusic();

            // Do not allow any more clicks
            eventSystem.enabled = false;
        }
    }

    public void GoToGame()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
    }

    public void OnSlideDone()
    {
        sliding = false;

        eventSystem.enabled = true; // After slide, clicks can be handled again

        UpdateNextAndPreviousBtns();
    }

    public void OnLevelPackUpSlideDone()
    {
        OnSlideDone();

        // The same lookup as in OnTransitionInDone. levelNr 0 in a pack other than "the_end" means
        // that a new pack has just opened, so the opening effect is spawned over the hidden
        // button.
        LevelInfo newInfo = GameManager.Instance.GetNext(SceneShare.packId, SceneShare.level);

        // Check if the up sliding was because of a new level pack 
        // ...or because the infopanel was reached (but not the end level).
        // then display planets rising from the ground
        if (newInfo.levelNr == 0 && newInfo.packId != "the_end")
        {
            Transform pack = Instantiate(openPack, Vector3.zero, Quaternion.identity);

            pack.SetParent(panels[currentPanel()]);
            pack.localScale = Vector3.one;
            pack.position = nextLevelPackBtn.position;

            DOVirtual.DelayedCall(0.1f, OpenLevelOneAfterLevelPackUp);
        }
    }

    public void OpenLevelOneAfterLevelPackUp()
    {
        Destroy(fakeNextLevelPackBtn.gameObject);
        nextLevelPackBtn.gameObject.SetActive(true);
        Sounds.Instance.playFx(Sounds.Instance.openPack);
    }

    public void OnOptionsClicked()
    {
        // Opening only enables the options Canvas; Options.OnCloseClicked disables it again.
        GameObject.Find("CanvasOptions").GetComponent<Canvas>().enabled = true;
    }

    public void OnGameCenterClicked()
    {
        Achievements.Instance.ShowLeaderboard();
    }

    public void OnPreviousClicked()
    {
        Slide(currentPanel() - 1);
    }

    public void OnNextClicked()
    {
        Slide(currentPanel() + 1);
    }

    private void AddButtonsToPanel(string packId, RectTransform panel)
    {
        float firstX = 0;
        float btnWidth = 0;
        // 4 rows by 8 columns give 32 levels per pack, the same count that
        // RemoveLevelBtnsFromPanels loops over.
        int nrRows = 4;
        int nrCols = 8;
        for (int r = 0; r < nrRows; r++)
        {
            for (int c = 0; c < nrCols; c++)
            {
                // Level numbers are 0-based in row-major order: row 1, column 2 is level 10,
                // labelled "11".
                int levelNr = r * nrCols + c;

                var lvlAvailability = GameManager.Instance.GetLevelAvailability(packId, levelNr);

                RectTransform lvlBtn = Instantiate<RectTransform>(ButtonForLevelAvailability(lvlAvailability));

                lvlBtn.SetParent(panel);
                lvlBtn.localScale = Vector3.one;

                Button btn = lvlBtn.GetComponent<Button>();

                Rect rect = lvlBtn.rect;

                // Store first pos and x
                if (btnWidth == 0)
                {
                    btnWidth = rect.width;
                    // Centres the row around x = 0. For a width of 100 and hSpace 20, the row
                    // spans 8 * 100 + 7 * 20 = 940, so the first centre is -470 + 50 = -420 and
                    // the last is -420 + 120 * 7 = 420.
                    firstX = -0.5f * (btnWidth * nrCols + hSpace * (nrCols - 1)) + 0.5f * btnWidth;
                }

                // Rows step down by btnWidth + vSpace, so the button width also serves as the row
                // height.
                lvlBtn.localPosition = new Vector3(firstX + (btnWidth + hSpace) * c, buttonStartY - (btnWidth + vSpace) * r);

                Text text = lvlBtn.GetComponentInChildren<Text>();
                text.text = "" + (levelNr + 1);
                // The full level name is how Update, OnTransitionInDone and
                // RemoveLevelBtnsFromPanels find this button through GameObject.Find.
                btn.name = GameManager.Instance.GetFullLevelName(packId, levelNr);

                // Level packs cant be found anywhere, so only add a listener if they can be entered
                if (Application.isEditor || lvlAvailability != LevelAvailability.Unavailable)
                    btn.onClick.AddListener(() => OnLevelBtnClicked(btn, packId, levelNr));
            }
        }
    }

    private void AddLevelBtnsToPanels()
    {
        List<string> packIds = GameManager.Instance.GetPackIds();

        foreach (string packId in packIds)
        {
            // Panels are found through the "_panel" names given in Start; a pack without a panel
            // is skipped.
            var panelGO = GameObject.Find(packId + "_panel");

            if (panelGO != null)
            {
                var panel = panelGO.GetComponent<RectTransform>();
                AddButtonsToPanel(packId, panel);
            }
        }
    }

    private void RemoveLevelBtnsFromPanels()
    {
        List<string> packIds = GameManager.Instance.GetPackIds();

        foreach (string packId in packIds)
        {
            for (int levelNr = 0; levelNr < 32; levelNr++)
            {
                GameObject lvlBtn = GameObject.Find(GameManager.Instance.GetFullLevelName(packId, levelNr));
                if (lvlBtn != null)
                {
                    Destroy(lvlBtn);
                }
            }
        }
    }

    private RectTransform ButtonForLevelAvailability(LevelAvailability la)
    {
        switch (la)
        {
            case LevelAvailability.Gold: return goldBtn;
            case LevelAvailability.Completed: return silverBtn;
            case LevelAvailability.Available: return availableBtn;
        }

        // Unavailable, and any value not listed above, gets the unavailable prefab.
        return unavailableBtn;
    }
}
