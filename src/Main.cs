/*
 * Runs a grid puzzle level: it builds level objects from a tile map, turns arrow keys or swipes
 * into moves, animates each move with DOTween, then settles the board in repeated passes until
 * nothing more changes. Input is queued as PlayerInput entries, and Update consumes them only
 * while state is Ready. StartMove gathers every pushed object, records a StateChange and plays one
 * sequence whose end calls OnAnimationEnd; that calls Resolve, whose own sequence calls
 * OnAnimationEnd again. Live objects sit in world and removed ones in hades, so the changes stack
 * can bring them back on rewind. Completing, skipping and leaving a level go through Transition
 * callbacks that load the next level or the menu scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Movers;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Main : MonoBehaviour
{
    /// <summary>
    /// Prefab placed above the board only on the level whose class is named Move1.
    /// </summary>
    public Transform tutorial;
	
	/// <summary>
	/// Effect prefabs spawned at object positions; subtracting (0, -0.5, 0) places most of them
	/// half a unit above the object.
	/// </summary>
	[Header("Animations")]
	public Transform duckRollAnim;
	public Transform explosionAnim;
	public Transform breakableAnim;
	public Transform lavaBurp;
	public Transform lavaToPit;
	public Transform olmecDoorBlink;

	/// <summary>
	/// One prefab per object type, picked in InstantiateFragAnim when a teleport lands on an
	/// occupied cell; Fatty and Hero share duckFrag, and both log types share logFrag.
	/// </summary>
	[Header("Frag Animations")]
	public Transform ballFrag;
	public Transform boulderFrag;
	public Transform breakableFrag;
	public Transform duckFrag;
	public Transform kamikazeFrag;
	public Transform logFrag;
	public Transform olmecFrag;

	/// <summary>
	/// Used for mine, kamikaze and olmec door explosions; OnExplosionShakeComplete puts the camera
	/// back afterwards.
	/// </summary>
	[Header("Big Shake")]
	public float bigShakeDuration;
	public Vector3 bigShakeStrength;
	public int bigShakeVibrato;
	public float bigShakeRandomness;

	/// <summary>
	/// Used for heavy landings and at the end of lava sinks.
	/// </summary>
	[Header("Small Shake")]
	public float smallShakeDuration;
	public Vector3 smallShakeStrength;
	public int smallShakeVibrato;
	public float smallShakeRandomness;

    /// <summary>
    /// Length in seconds of one move step, which other tweens scale: doors and elevators take 0.11
    /// s, lava sinks 0.44 s and the goal fall 0.33 s.
    /// </summary>
    public readonly float animDuration = 0.22f;
    /// <summary>
    /// Update still acts on a released input pushed less than this long ago, so a tap made while a
    /// move plays still counts if the board is Ready within 0.1 s of the press.
    /// </summary>
    private float inputSlackInSeconds = 0.1f;
    /// <summary>
    /// Parent of everything LoadLevel creates, so TearDown can remove a level by walking its
    /// children.
    /// </summary>
    private Transform worldRoot;

    /// <summary>
    /// Objects currently in play; movement, collision and goal queries all run against this list.
    /// </summary>
    private List<LevelObject> world;
    /// <summary>
    /// Objects removed by KillLevelObject, kept deactivated so OnRewindClicked can put them back
    /// into world.
    /// </summary>
    private List<LevelObject> hades;

    /// <summary>
    /// Gates input: Update starts moves only in Ready, PushKeyInput ignores input in Transition,
    /// and Moving covers the time from a move to the last Resolve pass.
    /// </summary>
    private State state;
    private int currentLevelNr;
    private string currentPackId;
    private string levelClassName;

    private Score score;
    private InGameUi gameUi;

    private LevelBuilder builder;
    /// <summary>
    /// Pending directional inputs, newest on top; Update reads only the top entry and clears the
    /// whole stack once that entry has ended.
    /// </summary>
    private Stack<PlayerInput> inputs;
    /// <summary>
    /// Camera position captured after the first level loads; resets and shake completions restore
    /// it.
    /// </summary>
    private Vector3 cameraPosition;

    private EventSystem eventSystem;
    /// <summary>
    /// Sink tweens for copies of objects drowned in lava, kept so a reset or rewind can kill them
    /// while they still play.
    /// </summary>
    private List<Tween> lavaAnimations;

    /// <summary>
    /// History for rewind: each player move pushes one Move entry, and each Resolve pass that
    /// changed anything pushes one Resolved entry above it.
    /// </summary>
    private Stack<StateChange> changes;

    /// <summary>
    /// Lets the first Update, not Start, begin the intro sequence.
    /// </summary>
    private bool introSequencePlayed;

    void Awake()
    {
        // When no PreGame instance exists, this scene is replaced by the PreGame scene.
        if (PreGame.Instance == null)
        {
            SceneManager.LoadScene("PreGame");
        }
        
    }

    void Start()
    {
        // Scene objects are found by name, so renaming EventSystem, Score, Canvas or LevelBuilder
        // breaks these lookups.
        eventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        inputs = new Stack<PlayerInput>();
	    score = GameObject.Find("Score").GetComponent<Score>();
        gameUi = GameObject.Find("Canvas").GetComponent<InGameUi>();
        builder = GameObject.Find("LevelBuilder").GetComponent<LevelBuilder>();
        // Created at runtime; TearDown destroys only its children, so the root itself survives
        // level changes.
        worldRoot = new GameObject("World").transform;
        world = new List<LevelObject>();
        hades = new List<LevelObject>();
        lavaAnimations = new List<Tween>();

        SetUpTouchControls();

        // An empty SceneShare.packId falls back to GameManager's first pack id; SceneShare.level
        // is used as it is.
        var packId = SceneShare.packId == String.Empty ? GameManager.Instance.GetPackIds().First() : SceneShare.packId;
        LoadLevel(packId, SceneShare.level);

        // Input stays blocked until the intro transition's callback sets Ready.
        state = State.Transition;

        // Read after LoadLevel, which changes only the camera's orthographic size, not its
        // position.
        cameraPosition = Camera.main.transform.position;
        changes = new Stack<StateChange>();

	    GameManager.Instance.SaveSceneOpened(SceneManager.GetActiveScene().name);

	    introSequencePlayed = false;
    }

    /// <summary>
    /// Plays the transition in around a point half a unit above the duck, hides the hero and shows
    /// it again 0.15 s later through PlayDuckLand. afterSkip is passed on to OnTransitionInEnded,
    /// which then leaves out the interstitial ad.
    /// </summary>
    public void PlayIntroSequence(bool afterSkip)
    {
        Transition.Instance.PlayTransitionIn(Queries.GetDuckPosition3dOrZero(world) + new Vector3(0, 0.5f, 0), () => OnTransitionInEnded(afterSkip));

        var hero = Queries.FindByType(LevelObjectType.Hero, world).FirstOrDefault();
        if (hero != null)
        {
            hero.Object.gameObject.SetActive(false);
        }
        DOVirtual.DelayedCall(0.15f, PlayDuckLand);

    }

    void Update()
    {
        // Done once, on the first frame rather than in Start.
        if (!introSequencePlayed)
        {
            introSequencePlayed = true;
            PlayIntroSequence(false);
        }

        // Key down pushes a held input and key up marks the newest matching input as ended; swipes
        // use the same pairing.
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            HandleKeyInput(Direction.Down, true);
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            HandleKeyInput(Direction.Up, true);
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            HandleKeyInput(Direction.Left, true);
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            HandleKeyInput(Direction.Right, true);
        }
        if (Input.GetKeyUp(KeyCode.DownArrow))
        {
            HandleKeyInput(Direction.Down, false);
        }
        if (Input.GetKeyUp(KeyCode.UpArrow))
        {
            HandleKeyInput(Direction.Up, false);
        }
        if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            HandleKeyInput(Direction.Left, false);
        }
        if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            HandleKeyInput(Direction.Right, false);
        }
        if (Input.GetKeyDown(KeyCode.R))
        {
            ResetByPlayer();
        }
        if (Input.GetKeyDown(KeyCode.M))
        {
            OnMuteClicked();
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            OnRewindClicked();
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Ignored while the event system is off, which OnGoToMenuClicked causes, so a second
            // Escape cannot start another transition; also ignored while the plug panel is open.
            if (eventSystem.enabled && !gameUi.ShowsPlugPanel())
            {
                OnGoToMenuClicked();
            }
        }

        // While an input is held (ended false), the top input moves again each time the board
        // returns to Ready. A released input moves only if it was pushed less than
        // inputSlackInSeconds ago, and either way the stack is then emptied, older entries
        // included. If StartMove finds nothing to move, state stays Ready and a held input retries
        // every frame.
        if (state == State.Ready)
        {
            if (inputs.Count > 0)
            {
                var input = inputs.Peek();
                if (Time.realtimeSinceStartup - input.time < inputSlackInSeconds || !input.ended)
                {
                    StartMove(world, input.direction);
                }
                if (input.ended)
                {
                    inputs.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the current level from scratch: TearDown empties the lists and the history,
    /// DOTween.KillAll stops remaining tweens, and the camera goes back in case a shake left it
    /// offset. It sets Ready at once and plays no intro itself; LevelUp follows it with one.
    /// </summary>
    private void Reset()
    {
        TearDown();
        DOTween.KillAll();
        
        LoadLevel(currentPackId, currentLevelNr);

        state = State.Ready;
        Camera.main.transform.position = cameraPosition;
        PlayLevelNumber();
    }

    /// <summary>
    /// Reached after the transition out started by OnSkipLevelClicked. Only mobile builds without
    /// the no-ads flag show a rewarded video; a video that is not ready counts as a failure, and
    /// all other platforms skip straight on.
    /// </summary>
    private void SkipLevel()
    {
        if (Application.isMobilePlatform && !GameManager.Instance.GetNoAds())
        {
            if (Advertisement.IsReady("rewardedVideo"))
            {
                var options = new ShowOptions { resultCallback = HandleRewardVideoCallback };
                Advertisement.Show("rewardedVideo", options);
            }
            else
            {
                HandleRewardVideoCallback(ShowResult.Failed);
            }
        }
        else
        {
            OnDoneShowRewardVideo();
        }
	    
    }

    /// <summary>
    /// A failed or skipped video plays the transition back in on the same level, with afterSkip
    /// true so no interstitial follows; only a finished video skips the level.
    /// </summary>
    private void HandleRewardVideoCallback(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Failed:
            case ShowResult.Skipped:
                Transition.Instance.PlayTransitionIn(Queries.GetDuckPosition3dOrZero(world) + new Vector3(0, 0.5f, 0), () => OnTransitionInEnded(true));
                break;
            case ShowResult.Finished:
                OnDoneShowRewardVideo();
                break;
        }
    }

    /// <summary>
    /// Marks the level as skipped and moves on the same way as completing it does.
    /// </summary>
    private void OnDoneShowRewardVideo()
    {
        LevelInfo nextLevelInfo = GameManager.Instance.GetNext(currentPackId, currentLevelNr);
        GameManager.Instance.SaveLevelSkipped(currentPackId, currentLevelNr);
        var lastLevelCompletedFirstTime = GameManager.Instance.GetLastLevelCompletedFirstTime();
        // && binds tighter than ||, so the menu is loaded if this was a first completion and the
        // next level is in another pack, or whenever the next pack id is the_end; otherwise the
        // next level is loaded in place.
        if (lastLevelCompletedFirstTime && nextLevelInfo.packId != currentPackId || nextLevelInfo.packId == "the_end")
        {
            Sounds.Instance.FadeMusic();
            LevelPackUp();
        }
        else
        {
            LevelUp(true);
        }
    }

    /// <summary>
    /// Builds the level's objects into world, assigns group ids, adds hedge rows, sizes the camera
    /// and picks the UI. It appends to world without clearing it, so callers other than Start run
    /// TearDown first.
    /// </summary>
    private void LoadLevel(String packId, int levelNr)
    {
        currentLevelNr = levelNr;
        currentPackId = packId;
        LevelBase level = GameManager.Instance.GetLevel(packId, levelNr);
        levelClassName = level.GetType().Name;

	    Debug.Log("Load " + levelClassName);

        score.start(level.Gold);

        MapTile[,] lvl = level.Level;

        var height = lvl.GetLength(0);
        var length = lvl.GetLength(1);

        // The grid is centred on the origin. With 5 rows and 7 columns the mids are 2 and 3, so
        // tile (row 0, col 0) gets coordinate (-3, -2) and tile (row 4, col 6) gets (3, 2).
        var heightMid = Mathf.FloorToInt(height / 2f);
        var lengthMid = Mathf.FloorToInt(length / 2f);

        for (int row = 0; row < height; row++)
        {
            for (int col = 0; col < length; col++)
            {
                var coordinate = new Vector2(col - lengthMid, row - heightMid);
                LevelObjectType objType = lvl[row, col].type;

                // One tile can produce several level objects; each is parented to worldRoot so
                // TearDown removes it.
                var lvlObjects = builder.GetLevelObjects(new IntVector2(col, row), coordinate, lvl);
                foreach (var lvlObject in lvlObjects)
                {
                    world.Add(lvlObject);
                    lvlObject.Object.SetParent(worldRoot);	    

                    // A log piece joins the group of the same-type piece one step in Direction.Up
                    // (vertical log) or Direction.Left (horizontal log) when exactly one is found
                    // there, and otherwise starts a new group. It can only join a piece that the
                    // row and column scan has already added to world.
                    if (lvlObject.MovesInGroup())
                    {
                        Vector2 previous = new Vector2();

                        if (objType == LevelObjectType.VerticalLog)
                        {
                            previous = Mathy.GetNextCoordinate(coordinate, Direction.Up);
                        }
                        else if (objType == LevelObjectType.HorizontalLog)
                        {
                            previous = Mathy.GetNextCoordinate(coordinate, Direction.Left);
                        }
                        var previousPieces = Queries.FindByPosition(previous, world).Where(o => o.Type == objType).ToList();
                        if (previousPieces.Count == 1)
                        {
                            lvlObject.GroupId = previousPieces.First().GroupId;
                        }
                        else
                        {
                            lvlObject.GroupId = Guid.NewGuid();
                        }
                    }
                    else
                    {
                        // Objects that do not move in a group each get a unique id.
                        lvlObject.GroupId = Guid.NewGuid();
                    }
                }
            }
        }

        // Hedge tiles go one row outside each end of the grid, at rowId -1 and h; with 5 rows
        // (heightMid 2) their y coordinates are -3 and 3. They are not added to world, so queries
        // over world do not see them.
        var w = lvl.GetLength(1);
        var h = lvl.GetLength(0);
        var hedge = builder.hedgeTop;
        for (int i = 0; i < 2; i++)
        {
            var rowId = i == 0 ? -1 : h;
            for (int col = 0; col < w; col++)
            {
                var hedgeCoordinate = new Vector2(col - lengthMid, rowId - heightMid);
                var hedgeTile = Instantiate(hedge, Mathy.CoordinateToPosition(hedgeCoordinate), Quaternion.identity);
                hedgeTile.SetParent(worldRoot);
            }
        }

        // The size depends only on the column count; see CalculateCameraSize.
        Camera.main.orthographicSize = CalculateCameraSize(length);

        // The tutorial level is recognised by its class name.
        if (levelClassName == "Move1")
        {
            var tut = Instantiate(tutorial, new Vector3(0, 1.5f, 0), Quaternion.identity);
            tut.SetParent(worldRoot);
            gameUi.showFirstLevelFirstTimeUi();
        }
        else
        {
            gameUi.showStdUi();

        }

		GameManager.Instance.SaveLevelStarted(currentPackId, levelNr);
    }

    /// <summary>
    /// Clears the lists and the undo history, kills lava sink tweens, and destroys every child of
    /// worldRoot, including the lava copies and iced lava parented there. Unity's Destroy takes
    /// effect at the end of the frame.
    /// </summary>
    private void TearDown()
    {
        DOTween.Clear();
        world.Clear();
        hades.Clear();
        changes.Clear();

        KillAllFreeAnimations();

        foreach (Transform child in worldRoot)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// A swipe that is not yet recognized pushes a held input, and a recognized one ends the
    /// matching input, mirroring key down and key up.
    /// </summary>
    private void SetUpTouchControls()
    {
        var swipe = new TKSwipeRecognizer(0.25f);
        swipe.gestureRecognizedEvent += (TKSwipeRecognizer r) =>
        {
            var ended = r.state == TKGestureRecognizerState.Recognized;
            if (r.completedSwipeDirection == TKSwipeDirection.Up)
            {
                HandleTouchEvent(Direction.Up, ended);
            }
            else if (r.completedSwipeDirection == TKSwipeDirection.Down)
            {
                HandleTouchEvent(Direction.Down, ended);
            }
            else if (r.completedSwipeDirection == TKSwipeDirection.Left)
            {
                HandleTouchEvent(Direction.Left, ended);
            }
            else if (r.completedSwipeDirection == TKSwipeDirection.Right)
            {
                HandleTouchEvent(Direction.Right, ended);
            }
        };
        TouchKit.addGestureRecognizer(swipe);

    }

    /// <summary>
    /// Collects every object pushed by a player-moved object in dir, animates them all together in
    /// one sequence, records them for rewind and counts a step. When no object can move, nothing
    /// happens and state stays Ready.
    /// </summary>
    private void StartMove(List<LevelObject> levelObjects, Direction dir)
    {
        // A set, so an object pushed by two player-moved objects is animated only once.
        HashSet<LevelObject> movers = new HashSet<LevelObject>();

        foreach (var lvlObj in levelObjects)
        {
            // Objects already collected as pushed by an earlier one are not walked again.
            if (lvlObj.MovedByPlayer() && !movers.Contains(lvlObj))
            {
                if (!Queries.CanMoveFrom(lvlObj, levelObjects))
                {
                    continue;
                }
                movers.UnionWith(GetMoversFromRollingObject(lvlObj, dir, levelObjects, new HashSet<LevelObject>()));
            }
        }

        if (movers.Count > 0)
        {	        
            // Each direction maps to a rotation axis and a pivot half a unit down and half a unit
            // out along the move; Up, for example, uses axis Vector3.right and pivot offset (0,
            // -0.5, 0.5). Each roll helper gets the object position plus this offset and the axis,
            // and a tween drives its rotation field to 90 while OnUpdate calls its Update.
            var dirVector = new Vector3();
            Vector3 offsetStatic = Vector3.zero;

            switch (dir)
            {
                case Direction.Up:
                    dirVector = Vector3.right;
                    offsetStatic = new Vector3(0, -0.5f, 0.5f);
                    break;
                case Direction.Down:
                    dirVector = Vector3.left;
                    offsetStatic = new Vector3(0, -0.5f, -0.5f);
                    break;
                case Direction.Left:
                    dirVector = Vector3.forward;
                    offsetStatic = new Vector3(-0.5f, -0.5f, 0);
                    break;
                case Direction.Right:
                    dirVector = Vector3.back;
                    offsetStatic = new Vector3(0.5f, -0.5f, 0);
                    break;
            }

            // Set before the tweens start, so Update takes no input until the last Resolve pass
            // sets Ready again.
            state = State.Moving;
            var sequence = DOTween.Sequence();
            var stateChange = new StateChange(StateChangeType.Move);

            foreach (LevelObject lvlObj in movers)
            {
	            // Other is kept for objects that neither roll nor slide, such as the hero or a
	            // breakable that shatters; Resolve reads this value to choose sounds.
	            Change changeType = Change.Other;

	            switch (lvlObj.Type)
                {
                    // A ball slides in a straight line until the next cell holds an object on its
                    // layer, and ends on the last free cell; if the first cell is already taken,
                    // it stays where it is. InstantSlide is driven by a time value tweened to 1
                    // over animDuration.
                    case LevelObjectType.Ball:
                        var next = Mathy.GetNextCoordinate(lvlObj.Position2D, dir);
                        var loop = true;
                        var position = lvlObj.Position2D;
                        while (loop)
                        {
                            var atNext = Queries.GetOccupyingObjectsOnSameLayer(next, lvlObj, world);
                            if (atNext.Count > 0)
                            {
                                loop = false;
                            }
                            else
                            {
                                position = next;
                                next = Mathy.GetNextCoordinate(next, dir);
                            }
                        }

                        var slide = new InstantSlide(lvlObj, Mathy.CoordinateToPosition(position, lvlObj.Position3D().y));
                        sequence.Insert(0.0f, DOTween.To(() =>
                        {
                            return slide.time;
                        }, x =>
                        {
                            slide.time = x;
                        }, 1f, animDuration)
                        .OnUpdate(slide.Update));
	                    changeType = Change.Slide;
                        break;

                    case LevelObjectType.Boulder:
                        var br = new BoulderRoll(lvlObj, lvlObj.Object.position + offsetStatic, dirVector);
                        sequence.Insert(0.0f, DOTween.To(() =>
                        {
                            return br.rotation;
                        }, x =>
                        {
                            br.rotation = x;
                        }, 90.0f, animDuration)
                        .SetEase(Ease.InOutQuad)
                        .OnUpdate(br.Update));
	                    changeType = Change.Roll;
                        break;

                    // A breakable rolls only if the cell ahead is free on its layer; otherwise it
                    // shatters in place and is removed. GetMoversFromRollingObject allows this by
                    // accepting a breakable without recursing into what it hits.
                    case LevelObjectType.Breakable:
                        var others = Queries.GetOccupyingObjectsOnSameLayer(Mathy.GetNextCoordinate(lvlObj.Position2D, dir), lvlObj, levelObjects);
                        bool blocked = others.Count > 0;
                        if (!blocked)
                        {
                            var brr = new BoulderRoll(lvlObj, lvlObj.Object.position + offsetStatic, dirVector);
                            sequence.Insert(0.0f, DOTween.To(() =>
                            {
                                return brr.rotation;
                            }, x =>
                            {
                                brr.rotation = x;
                            }, 90.0f, animDuration)
                            .SetEase(Ease.InOutQuad)
                            .OnUpdate(brr.Update));
	                        changeType = Change.Roll;
                        }
                        else
                        {
                            Sounds.Instance.playFx(Sounds.Instance.breakableBreak);
                            Instantiate(breakableAnim, lvlObj.Object.position - new Vector3(0, -0.5f, 0), Quaternion.identity);
                            KillLevelObject(lvlObj);
                        }
                        break;

                    case LevelObjectType.Fatty:
                        var fr = new HeroRoll(lvlObj, lvlObj.Object.position + offsetStatic, dirVector);
                        sequence.Insert(0.0f, DOTween.To(() =>
                        {
                            return fr.rotation;
                        }, x =>
                        {
                            fr.rotation = x;
                        }, 90.0f, animDuration)
                        .SetEase(Ease.InOutQuad)
                        .OnUpdate(fr.Update));
	                    changeType = Change.Roll;
                        break;

                    // The hero rolls like the others but keeps Change.Other and plays the roll
                    // sound itself.
                    case LevelObjectType.Hero:
                        var hr = new HeroRoll(lvlObj, lvlObj.Object.position + offsetStatic, dirVector);
                        sequence.Insert(0.0f, DOTween.To(() =>
                        {
                            return hr.rotation;
                        }, x =>
                        {
                            hr.rotation = x;
                        }, 90.0f, animDuration)
                        .SetEase(Ease.InOutQuad)
                        .OnUpdate(hr.Update));
                        Sounds.Instance.PlayRoll();
                        break;

                    // A kamikaze does not roll; DOMove carries it one cell.
                    case LevelObjectType.Kamikaze:
                        sequence.Insert(0.0f, lvlObj.Object.DOMove(lvlObj.Position3D() + Mathy.GetVectorForDirection(dir), animDuration).SetEase(Ease.InOutQuad));
                        Sounds.Instance.playFx(Sounds.Instance.slide);
                        changeType = Change.Slide;
                        break;

                    case LevelObjectType.Olmec:
                        var or = new BoulderRoll(lvlObj, lvlObj.Object.position + offsetStatic, dirVector);
                        sequence.Insert(0.0f, DOTween.To(() =>
                        {
                            return or.rotation;
                        }, x =>
                        {
                            or.rotation = x;
                        }, 90.0f, animDuration)
                        .SetEase(Ease.InOutQuad)
                        .OnUpdate(or.Update));
                        changeType = Change.Roll;
                        break;

                    case LevelObjectType.VerticalLog:
                    case LevelObjectType.HorizontalLog:

                        // When Queries.Alone holds, a log rolls with SingleLogRoll. Otherwise a
                        // horizontal log pushed where Mathy.Vertical holds, or a vertical log
                        // pushed where Mathy.Horizontal holds, rolls with LogRoll, and a log
                        // pushed along its own axis slides one cell.
                        if (Queries.Alone(lvlObj, levelObjects))
                        {
                            var slr = new SingleLogRoll(lvlObj, lvlObj.Object.position + offsetStatic, dirVector, dir);
                            sequence.Insert(0.0f, DOTween.To(() =>
                            {
                                return slr.rotation;
                            }, x =>
                            {
                                slr.rotation = x;
                            }, 90.0f, animDuration)
                            .SetEase(Ease.InOutQuad)
                            .OnUpdate(slr.Update));
                            changeType = Change.Roll;
                        }
                        else if (lvlObj.Type == LevelObjectType.HorizontalLog && Mathy.Vertical(dir)
                            || lvlObj.Type == LevelObjectType.VerticalLog && Mathy.Horizontal(dir))
                        {
                            var lr = new LogRoll(lvlObj, lvlObj.Object.position + offsetStatic, dirVector);
                            sequence.Insert(0.0f, DOTween.To(() =>
                            {
                                return lr.rotation;
                            }, x =>
                            {
                                lr.rotation = x;
                            }, 90.0f, animDuration)
                            .SetEase(Ease.InOutQuad)
                            .OnUpdate(lr.Update));
                            changeType = Change.Roll;
                        }
                        else
                        {
                            sequence.Insert(0.0f, lvlObj.Object.DOMove(lvlObj.Position3D() + Mathy.GetVectorForDirection(dir), animDuration).SetEase(Ease.InOutQuad));
                            Sounds.Instance.orderFx(Sounds.Instance.slide);
                            changeType = Change.Slide;
                        }
                        break;
                }

	            stateChange.Add(lvlObj, changeType);
            }

	        // Pushed before the animation ends, so the Peek in Resolve sees this move's entries.
	        changes.Push(stateChange);

            // Only a sequence with tweens schedules OnAnimationEnd.
            if (sequence.Duration() > 0)
            {
                sequence.AppendCallback(() => OnAnimationEnd(world));
            }

	        // Spawns an effect half a unit above the duck, only when the duck itself is among the
	        // movers.
	        LevelObject duck = world.Where(x => x.Type == LevelObjectType.Hero).First();
	        if (duck != null && movers.Contains(duck))
	        {
		        Instantiate(duckRollAnim, duck.Object.position - new Vector3(0, -0.5f, 0), Quaternion.identity);
	        }

	        // Each accepted move counts one step, which OnRewindClicked takes back.
	        score.addStep();
        }
    }

    /// <summary>
    /// Recursively builds the set of objects that move when lvlObject moves one cell in dir:
    /// lvlObject itself, the objects on its layer in the next cell and the rest of its group, plus
    /// whatever each of those pushes in turn. An empty set means the push is blocked. lookedAt is
    /// shared across the recursion, so group members already walked are not added again by each
    /// other.
    /// </summary>
    private static HashSet<LevelObject> GetMoversFromRollingObject(LevelObject lvlObject, Direction dir, List<LevelObject> world, HashSet<LevelObject> lookedAt)
    {
        lookedAt.Add(lvlObject);
        var collisionObjects = new HashSet<LevelObject>();
        Vector2 nextCoordinate = Mathy.GetNextCoordinate(lvlObject.Position2D, dir);
        List<LevelObject> toCheck = Queries.GetOccupyingObjectsOnSameLayer(nextCoordinate, lvlObject, world);
        collisionObjects.Add(lvlObject);

        if (lvlObject.MovesInGroup())
        {
            var pushedInGroup = Queries.GetGroup(lvlObject.GroupId, world).Except(lookedAt);
            foreach (var sameGroup in pushedInGroup)
            {
                toCheck.Add(sameGroup);
            }
        }

        // Each candidate must match one of the listed cases: a player-moved object pushing
        // something movable that CanMoveFrom allows, a kamikaze meeting something explosive, a
        // breakable, a member of the same movable group, or a player-moved target. Any other
        // candidate blocks the whole push.
        foreach (var checkedObject in toCheck)
        {
            if(lvlObject.MovedByPlayer() && checkedObject.Moveable() && Queries.CanMoveFrom(checkedObject, world)
                || lvlObject.Type == LevelObjectType.Kamikaze && checkedObject.CanExplode()
                || lvlObject.Type == LevelObjectType.Breakable ||
                lvlObject.GroupId == checkedObject.GroupId && lvlObject.Moveable() || checkedObject.MovedByPlayer())
            {
                // A candidate that passes but is not moveable or not on the same layer is simply
                // not added, and the loop goes on.
                if (checkedObject.Moveable() && Queries.IsOnSameLayer(lvlObject, checkedObject))
                {

                    var bomb = lvlObject.Type == LevelObjectType.Kamikaze && checkedObject.CanExplode();
                    var breakable = lvlObject.Type == LevelObjectType.Breakable;

                    // A kamikaze meeting something explosive and a breakable both stop here
                    // instead of recursing, so they move into the occupied cell, where Resolve's
                    // kamikaze pass or StartMove's breaking handles them.
                    HashSet<LevelObject> others = bomb || breakable? new HashSet<LevelObject>() : GetMoversFromRollingObject(checkedObject, dir, world, lookedAt);
                    // An empty result from a pushed object empties this set too, so one blocked
                    // object anywhere along the chain cancels every move that depends on it.
                    if (others.Count > 0 || bomb || breakable)
                    {
                        collisionObjects.UnionWith(others);
                    }
                    else
                    {
                        collisionObjects.Clear();
                        break;
                    }
                }
            }
            else
            {
                collisionObjects.Clear();
                break;
            }
        }

        return collisionObjects;
    }

    /// <summary>
    /// Runs after every move or Resolve sequence. Resolve returns a sequence that already calls
    /// back here when it has tweens, so state stays Moving through a chain of passes and becomes
    /// Ready only after a pass with nothing to animate.
    /// </summary>
    private void OnAnimationEnd(List<LevelObject> world)
    {
        Sequence resolved = Resolve(world);

        if (resolved.Duration() > 0)
	    {
            state = State.Moving;
        }
        else
        {
            state = State.Ready;
        }

        // A win sets Moving again, so no input is taken while the hero sinks 3 units over 0.33 s
        // and the transition out follows.
        if (Queries.IsHeroOnGoal(world))
        {
            GameManager.Instance.SaveLevelCompleted(currentPackId, currentLevelNr, score.Steps());
            Achievements.Instance.PostSocialScores();
            state = State.Moving;
            LevelObject hero = world.Where(x => x.Type == LevelObjectType.Hero).First();
            hero.Object.DOMove(hero.Position3D() + new Vector3(0, -3, 0), animDuration * 1.5f).SetEase(Ease.InOutQuad).OnComplete(OnHeroFallInGoalComplete);
            // Finishing in no more steps than GetStepsForLevel returns plays the gold sound and
            // shows the gold effect above the goal.
            if (score.Steps() > GameManager.Instance.GetStepsForLevel(currentPackId, currentLevelNr))
            {
                Sounds.Instance.playFx(Sounds.Instance.levelComplete);
            }
            else
            {
                Sounds.Instance.playFx(Sounds.Instance.levelCompleteGold);
                var goal = Queries.FindByType(LevelObjectType.Goal, this.world).FirstOrDefault();
                Transition.Instance.PlayGoldEffect(goal.Object.position + new Vector3(0, 0.5f, 0));
            }
        }
    }

    /// <summary>
    /// One settling pass after an animation. It snaps movers to the grid and plays sounds for the
    /// newest recorded change, then handles mines, doors, kamikazes, elevators, drops and lava, the
    /// olmec doors and teleports, in that order. movers is fetched again between stages, so later
    /// stages see kills made by earlier ones. Every object changed in this pass goes into one
    /// Resolved entry for rewind.
    /// </summary>
    private Sequence Resolve(List<LevelObject> world)
    {
        var sequence = DOTween.Sequence();

        bool resolved = false;
	    bool shake = false;

	    StateChange stateChange = new StateChange(StateChangeType.Resolved);

	    List<LevelObject> movers = Queries.GetMovables(world);
        foreach (var mover in movers)
        {
            // Coordinates are re-derived from the transforms the tweens moved, then the transforms
            // are snapped back onto the grid at their current height, so Position2D matches where
            // each object ended up.
            mover.Position2D = Mathy.PositionToCoordinate(mover.Object.position);
            mover.Object.position = Mathy.CoordinateToPosition(mover.Position2D, mover.Object.position.y);
        }

        // Peek reads the newest history entry: the move on the first pass and the previous pass's
        // Resolved entry on later ones. Landing sounds therefore play one pass after the drop that
        // caused them.
        List<LevelObjectChange> changedObjects = changes.Peek().ChangedObjects;
        foreach (var changedObject in changedObjects)
        {
	        if (changedObject.ChangedBy == Change.Other)
	        {
		        // A pushed object other than the hero that stays on the board plays the push
		        // sound.
		        if (changedObject.Object.Type != LevelObjectType.Hero && !(Queries.WillDrop(changedObject.Object, world) || Queries.WillDrown(changedObject.Object, world)))
		        {
			        Sounds.Instance.orderFx(Sounds.Instance.duckPushed);
		        }
	        }
	        else if (changedObject.ChangedBy == Change.Drop)
	        {
		        // An object recorded as dropping in the previous pass lands now, unless it keeps
		        // falling or drowns. A fatty, or a log that Queries.Alone does not hold for, sets
		        // shake for the small camera shake.
		        if (!Queries.WillDrop(changedObject.Object, world) && !Queries.WillDrown(changedObject.Object, world))
		        {
			        Sounds.Instance.orderFx(Sounds.Instance.land);
			        if (changedObject.ChangedBy == Change.Drop)
			        {
				        if ((changedObject.Object.Type == LevelObjectType.Fatty)
					        || ((changedObject.Object.Type == LevelObjectType.HorizontalLog
						        || changedObject.Object.Type == LevelObjectType.VerticalLog)
					        && !Queries.Alone(changedObject.Object, world)))
				        {
					        shake = true;
				        }
			        }
		        }
	        }
	        if (Queries.PressesToggle(changedObject.Object, world))
	        {
		        Sounds.Instance.orderFx(Sounds.Instance.toggleLand);
	        }
        }

        // A mover on a mine on its own layer destroys both, and break stops after the first mine
        // in that cell. resolved makes the big shake play at the end.
        foreach (var mover in movers)
        {
            var found = Queries.FindByPosition(mover.Position2D, world);
            foreach (var possibleMine in found)
            {
                if (possibleMine.Type == LevelObjectType.Mine && Queries.GetLayer(possibleMine) == Queries.GetLayer(mover))
                {
                    Sounds.Instance.playFx(Sounds.Instance.explosion);

                    if (mover.Type == LevelObjectType.Olmec)
                    {
                        OnOlmecDies();
                    }

                    Instantiate(explosionAnim, possibleMine.Object.position - new Vector3(0, -0.5f, 0), Quaternion.identity);
                    resolved = true;
                    stateChange.Add(possibleMine, Change.Other);
                    stateChange.Add(mover, Change.Other);
                    KillLevelObject(possibleMine);
                    KillLevelObject(mover);
                    break;
                }
            }            
        }

        // Fetched again so that objects killed above are not handled again.
        movers = Queries.GetMovables(world);

        // Doors open only once Queries.AllTogglesPressed holds; each door still active is
        // deactivated and lowered one unit over 0.11 s.
        if (Queries.AllTogglesPressed(world))
        {
            List<LevelObject> doors = world.Where(x => x.Type == LevelObjectType.Door).ToList();
            List<LevelObject> nonDoors = world.Where(x => x.Type != LevelObjectType.Door).ToList();
            bool opensSomething = false;
            foreach (var door in doors)
            {
                if (door.Active)
                {
                    opensSomething = true;
                    stateChange.Add(door, Change.Other);
                    door.Active = false;

                    sequence.Insert(0.0f,
                        door.Object.DOMove(Mathy.CoordinateToPosition(door.Position2D, door.Object.position.y - 1), animDuration * 0.50f).SetEase(Ease.InOutQuad)
                        );
                    // Objects standing on an opened door that is below ground fall with it, group
                    // and all. Drop is tested against nonDoors because the door below still
                    // counts as a floor in the world list.
                    if (door.Position3D().y < 0)
                    {
                        var occupying = Queries.FindByPosition(door.Position2D, world);
                        foreach (var firstInStack in occupying)
                        {
                            var group = Queries.GetGroup(firstInStack.GroupId, world);
                            if (firstInStack.Equals(door))
                            {
                                continue;
                            }
                            if (firstInStack.HasGravity() && Queries.WillDrop(firstInStack, nonDoors))
                            {
                                foreach (var sameGroupMember in group)
                                {
                                    sequence.Insert(0.0f,
                                        sameGroupMember.Object.DOMove(
                                            Mathy.CoordinateToPosition(sameGroupMember.Position2D,
                                                sameGroupMember.Object.position.y - 1), animDuration * 0.50f).SetEase(Ease.InOutQuad)
                                        );
	                                stateChange.Add(sameGroupMember, Change.Other);
                                }
                            }
                        }
                    }
                }
            }
            if (opensSomething)
            {
                Sounds.Instance.playFx(Sounds.Instance.doorOpen);
            }
        }

        // When more than one explodable object shares the kamikaze's cell and layer, each of them
        // is removed and olmecs among them trigger OnOlmecDies; one explosion effect then plays at
        // the kamikaze.
        var kamikazes = Queries.FindByType(LevelObjectType.Kamikaze, movers);
        foreach(var kamikaze in kamikazes)
        {
            var exploded = false;
            var explosives = world.Where(x => x.Position2D == kamikaze.Position2D && x.CanExplode() && Queries.IsOnSameLayer(kamikaze, x)).ToList();
            if (explosives.Count > 1)
            {                
                foreach (var exploding in explosives)
                {
                    if (explosives.Count == 2 || Queries.IsOnSameLayer(kamikaze, exploding))
                    {
	                    stateChange.Add(exploding, Change.Other);
                        KillLevelObject(exploding);
                        exploded = true;
                        resolved = true;
                        if (exploding.Type == LevelObjectType.Olmec)
                        {
                            OnOlmecDies();
                        }
                    }
                }
            }
            if (exploded)
            {
                Sounds.Instance.playFx(Sounds.Instance.explosion);
                Instantiate(explosionAnim, kamikaze.Object.position - new Vector3(0, -0.5f, 0), Quaternion.identity);
            }

        }

        movers = Queries.GetMovables(world);

        // An elevator is lowered to y -1.5 or raised to -0.5. An empty elevator above -1.1 (so a
        // raised one) goes down, and an occupied one below -0.5 (so a lowered one) goes up; an
        // elevator already in the matching state is left alone.
        var elevators = Queries.FindByType(LevelObjectType.Elevator, world);
        foreach (var elevator in elevators)
        {
            var lvlObjs = Queries.GetOccupyingObjectsOnLayer(elevator.Position2D, Queries.GetLayer(elevator) + 1, world);
            if (lvlObjs.Count == 0)
            {
                if (elevator.Position3D().y > -1.1f)
                {
                    sequence.Insert(0.0f,
                            elevator.Object.DOMove(Mathy.CoordinateToPosition(elevator.Position2D, -1.5f), animDuration * 0.50f).SetEase(Ease.Linear)
                        );
	                stateChange.Add(elevator, Change.Other);
                }
            }

            if (lvlObjs.Count > 0)
            {
                if (elevator.Position3D().y < -0.5f)
                {
                    // An occupied lowered elevator rises only if nothing stands on any member of
                    // any occupant's group; every member of those groups is then moved up with it,
                    // so a log partly on the elevator moves as a whole.
                    var intoElevator = true;
                    var forElevator = new List<LevelObject>();
                    foreach (var lvlObj in lvlObjs)
                    {
                        var group = Queries.GetGroup(lvlObj.GroupId, world);
                        foreach (var member in group)
                        {
                            var on = Queries.GetOccupyingObjectsOnLayer(member.Position2D, Queries.GetLayer(member) + 1, world);
                            if (on.Count > 0)
                            {
                                intoElevator = false;
                                break;
                            }
                        }
                        forElevator.AddRange(group);
                    }
                    if (intoElevator)
                    {
                        Sounds.Instance.playFx(Sounds.Instance.elevatorUp);
                        sequence.Insert(0.0f,
                                elevator.Object.DOMove(Mathy.CoordinateToPosition(elevator.Position2D, -0.5f), animDuration * 0.50f).SetEase(Ease.Linear)
                            );
	                    stateChange.Add(elevator, Change.Other);
                        foreach (var element in forElevator)
                        {
                            sequence.Insert(0.0f,
                                    element.Object.DOMove(Mathy.CoordinateToPosition(element.Position2D), animDuration * 0.50f).SetEase(Ease.Linear)
                                );
	                        stateChange.Add(element, Change.Other);
                        }
                    }
                }
            }
        }

        // Falling objects go down to y -0.5 and are recorded as Drop, so the next pass can play
        // the landing. Objects that drown are removed at once, while a copy sinks 1.1 units over
        // 0.44 s; its OnKill destroys it if a reset or rewind kills the tween.
        foreach (var mover in movers)
        {
            if (mover == null) continue;

            if (Queries.WillDrop(mover, world))
            {
                sequence.Insert(0.0f,
                    mover.Object.DOMove(Mathy.CoordinateToPosition(mover.Position2D, -0.5f), animDuration * 0.50f).SetEase(Ease.InOutQuad)
                    );
	            stateChange.Add(mover, Change.Drop);
            }
            else if (Queries.WillDrown(mover, world))
            {
                var copy = Instantiate(mover.Object);
                copy.SetParent(mover.Object.parent);
                Vector3 pos = copy.position;
                var type = mover.Type;

                var tween = copy.DOMove(copy.position + new Vector3(0, -1.1f, 0), animDuration * 2)
                    .SetEase(Ease.InQuad)
                    .OnComplete(() => OnDrownedInLavaEnded(copy, type, pos))
                    .OnKill(() => Destroy(copy.gameObject));

                lavaAnimations.Add(tween);
	            stateChange.Add(mover, Change.Other);
                KillLevelObject(mover);

                // A breakable fills the lava cell: the lava under it is removed and an iced lava
                // object is added to world, recorded as Spawn so rewind destroys it again.
                if (mover.Type == LevelObjectType.Breakable)
                {
                    Sounds.Instance.playFx(Sounds.Instance.breakableMelt);
                    LevelObject lava = Queries.FindByTypeAndPosition(LevelObjectType.Lava, Mathy.PositionToCoordinate(pos), this.world).FirstOrDefault();
                    if (lava != null)
                    {
                        stateChange.Add(lava, Change.Other);
                        KillLevelObject(lava);
                        var iced = builder.GetLavaIced(lava.Position2D);
                        iced.Object.SetParent(worldRoot);
                        stateChange.Add(iced, Change.Spawn);
                        this.world.Add(iced);
                    }
                }
                else
                {
                    Sounds.Instance.playFx(Sounds.Instance.lavaDrown);
                }
            }
        }

        // Once no olmec is left in world, every olmec door is removed now and a copy of it
        // explodes after 0.44 s.
        var olmecDoors = Queries.FindByType(LevelObjectType.OlmecDoor, world);
        var olmecs = Queries.FindByType(LevelObjectType.Olmec, world);
        if (olmecs.Count == 0 && olmecDoors.Count > 0)
        {
            foreach (var door in olmecDoors)
            {
                var copy = Instantiate(door.Object);
                copy.SetParent(door.Object.parent);
                DOVirtual.DelayedCall(animDuration * 2, () => OnOlmecDoorExplode(copy));
                stateChange.Add(door, Change.Other);
                KillLevelObject(door);
            }
        }

        // Objects from the newest history entry that sit on a teleport, and for which
        // Queries.Alone holds, are sent to the first other teleport found. Entries made by a
        // teleport are skipped, so the object does not bounce back on the next pass; objects
        // already in hades are skipped too.
        foreach(var movedObj in changedObjects)
        {
            var lvlObj = movedObj.Object;

            if (movedObj.ChangedBy != Change.Teleport && !hades.Contains(lvlObj) && Queries.IsOnTeleport(lvlObj, world) && Queries.Alone(lvlObj, world))
            {
                var teleport = world.Where(x => x.Type == LevelObjectType.Teleport && x.Position2D != lvlObj.Position2D).FirstOrDefault();
                if (teleport != null)
	            {
		            // A copy sinks 2.5 units at the source and is destroyed, while the real object
		            // starts 2 units under the target and rises to 1 unit above it over 0.11 s.
		            var copy = Instantiate(lvlObj.Object);
		            copy.SetParent(lvlObj.Object.parent);
		            sequence.Insert(0.0f,
			            copy.DOMove(copy.position + new Vector3(0, -2.5f, 0), animDuration * 0.5f)
				            .SetEase(Ease.OutQuart)
				            .OnComplete(() => Destroy(copy.gameObject)));

		            stateChange.Add(lvlObj, Change.Teleport);

		            lvlObj.Object.position = teleport.Position3D() + new Vector3(0, -2, 0);
		            sequence.Insert(0.0f,
			            lvlObj.Object.DOMove(teleport.Position3D() + Vector3.up, animDuration * 0.5f)
				            .SetEase(Ease.OutBack));
		            Sounds.Instance.playFx(Sounds.Instance.teleport);

		            // Whatever stands on the layer above the target teleport is destroyed, with a
		            // frag effect.
		            var otherObject = Queries.FindByPositionAndLayer(teleport.Position2D,
			            Queries.GetLayer(teleport) + 1, world);
		            if (otherObject != null)
		            {
			            Sounds.Instance.playFx(Sounds.Instance.telefrag);
			            InstantiateFragAnim(otherObject);
			            if (otherObject.Type == LevelObjectType.Olmec)
			            {
				            OnOlmecDies();
			            }
			            stateChange.Add(otherObject, Change.Other);
			            KillLevelObject(otherObject);
		            }
	            }
            }
        }

	    // Passes that changed nothing are not pushed, so the history holds only passes with
	    // recorded objects.
	    if (stateChange.Count() > 0)
	    {
		    changes.Push(stateChange);
	    }

        // Explosions take priority: the big shake plays if anything exploded, and the small one
        // only for heavy landings.
        if (resolved)
        {
            Camera.main.DOShakePosition(bigShakeDuration, bigShakeStrength, bigShakeVibrato, bigShakeRandomness).OnComplete(OnExplosionShakeComplete);
        }
	    else if (shake)
	    {
		    Camera.main.DOShakePosition(smallShakeDuration, smallShakeStrength, smallShakeVibrato, smallShakeRandomness).OnComplete(OnExplosionShakeComplete);
	    }

        // Only a pass with tweens continues the chain.
        if (sequence.Duration() > 0)
        {
            sequence.AppendCallback(() => OnAnimationEnd(world));
        }

        return sequence;
    }

    /// <summary>
    /// Removal is soft: the object is hidden and moved from world to hades so rewind can restore
    /// it, and then its old group is split into its remaining parts.
    /// </summary>
    private void KillLevelObject(LevelObject lvlObj)
    {
        lvlObj.Object.gameObject.SetActive(false);
        hades.Add(lvlObj);
        this.world.Remove(lvlObj);
        Regroup(lvlObj.GroupId);
    }

    /// <summary>
    /// After a member is removed, the remaining members of the old group get fresh ids. The first
    /// member still carrying groupId gets a new id, shared with what Queries.GetConnectedGroup
    /// returns for it, and any member still left with the old id starts a further group. A group of
    /// one keeps its id.
    /// </summary>
    private void Regroup(Guid groupId)
    {
        List<LevelObject> group = Queries.GetGroup(groupId, world);
        if (group.Count() > 1)
        {
            foreach (var lvlObj in group)
            {
                if (lvlObj.GroupId == groupId)
                {
                    Guid newGroupId = Guid.NewGuid();
                    Queries.GetConnectedGroup(lvlObj, group).ForEach(lo => lo.GroupId = newGroupId);
                }
            }
        }
    }

    /// <summary>
    /// End of a lava sink: the sinking copy is destroyed, the camera shakes slightly, and an olmec
    /// death is announced.
    /// </summary>
    private void DestroyMe(Transform copy, LevelObjectType type)
    {
        Destroy(copy.gameObject);
        Camera.main.DOShakePosition(smallShakeDuration, smallShakeStrength, smallShakeVibrato, smallShakeRandomness).OnComplete(OnExplosionShakeComplete);

        if (type == LevelObjectType.Olmec)
        {
            OnOlmecDies();
        }
    }

    /// <summary>
    /// Plays the death sound and shows a blink effect above the first olmec door, if one remains.
    /// </summary>
    private void OnOlmecDies()
    {
        Sounds.Instance.playFx(Sounds.Instance.olmecDies);
        LevelObject olmecDoor = Queries.FindByType(LevelObjectType.OlmecDoor, world).FirstOrDefault();

        if (olmecDoor != null)
        {
            Instantiate(olmecDoorBlink, olmecDoor.Position3D() - new Vector3(0, -0.5f, 0), Quaternion.identity);
        }
    }

    /// <summary>
    /// Delayed end of an olmec door: explosion effect, sound and big shake, then the copy is
    /// destroyed.
    /// </summary>
    private void OnOlmecDoorExplode(Transform olmecDoor)
    {
        Instantiate(explosionAnim, olmecDoor.position - new Vector3(0, -0.5f, 0), Quaternion.identity);
        Sounds.Instance.playFx(Sounds.Instance.olmecDoorDies);
        Camera.main.DOShakePosition(bigShakeDuration, bigShakeStrength, bigShakeVibrato, bigShakeRandomness).OnComplete(OnExplosionShakeComplete);
        Destroy(olmecDoor.gameObject);
    }

    /// <summary>
    /// Chooses what the transition out leads to with the same test as OnDoneShowRewardVideo, then
    /// plays it centred above the goal; completion was already saved in OnAnimationEnd.
    /// </summary>
    private void OnHeroFallInGoalComplete()
    {
        LevelObject goal = Queries.FindByType(LevelObjectType.Goal, world).FirstOrDefault();
        LevelInfo next = GameManager.Instance.GetNext(currentPackId, currentLevelNr);
        var lastLevelCompletedFirstTime = GameManager.Instance.GetLastLevelCompletedFirstTime();
        TransitionCallback onTransitionOutFin = () => LevelUp(false);
        if (lastLevelCompletedFirstTime && next.packId != currentPackId || next.packId == "the_end")
        {
            Sounds.Instance.FadeMusic();
            onTransitionOutFin = () => LevelPackUp();
        }
        Transition.Instance.PlayTransitionOut(goal.Object.position + new Vector3(0, 0.5f, 0), onTransitionOutFin);
    }

    /// <summary>
    /// Moves to the level GetNext returns, rebuilds it through Reset and plays the intro; afterSkip
    /// true leaves out the interstitial at its end.
    /// </summary>
    private void LevelUp(bool afterSkip)
    {
        LevelInfo next = GameManager.Instance.GetNext(currentPackId, currentLevelNr);
        currentPackId = next.packId;
        currentLevelNr = next.levelNr;
        Reset();
        PlayIntroSequence(afterSkip);
    }

    /// <summary>
    /// Hands the current pack and level to SceneShare, which Start reads on the next load, before
    /// switching to the menu.
    /// </summary>
    private void LevelPackUp()
    {
        SceneShare.packId = currentPackId;
        SceneShare.level = currentLevelNr;
        GoToMenu();
    }

    /// <summary>
    /// Shakes move the camera; this puts it back at the stored position.
    /// </summary>
    private void OnExplosionShakeComplete()
    {
        Camera.main.transform.position = cameraPosition;
    }

    /// <summary>
    /// Scales the orthographic size with the column count and corrects for screens other than 16:9.
    /// For 11 columns on a 16:9 screen this gives 1 × 11 × 0.25 × 1.0909 ≈ 3.0; on a 2:1 screen the
    /// factor is 0.889, giving about 2.67.
    /// </summary>
    private static float CalculateCameraSize(int width)
    {
        const float aspect = (float)16 / 9;
        var deviceAspect = Camera.main.aspect;
        var fv = aspect / deviceAspect;
        return fv * width * 0.25f * 1.09090909090909090909f;
    }

    /// <summary>
    /// Kills the lava sink tweens; each one's OnKill destroys its sinking copy.
    /// </summary>
    private void KillAllFreeAnimations()
    {
        foreach (var animation in lavaAnimations)
        {
            animation.Kill();
        }
        lavaAnimations.Clear();
    }

    /// <summary>
    /// Pushes an input that is already ended, so Update acts on it only within inputSlackInSeconds
    /// of the push.
    /// </summary>
    private void PushInput(Direction dir)
    {
        if (state != State.Transition)
        {
            this.inputs.Push(new PlayerInput { direction = dir, time = Time.realtimeSinceStartup, ended = true });
        }
    }

    /// <summary>
    /// Pushes a held input; in Transition state the input is dropped.
    /// </summary>
    private void PushKeyInput(Direction dir)
    {
        if (state != State.Transition)
        {
            this.inputs.Push(new PlayerInput { direction = dir, time = Time.realtimeSinceStartup, ended = false });
        }
    }

    /// <summary>
    /// On key up, the stack is searched from the newest entry and only the first entry with this
    /// direction is ended. Setting ended through the foreach variable changes the stored entry,
    /// since PlayerInput is a reference type here.
    /// </summary>
    private void HandleKeyInput(Direction dir, bool down)
    {
        if (down)
        {
            PushKeyInput(dir);
        }
        else
        {
            foreach (var input in inputs)
            {
                if (input.direction == dir)
                {
                    input.ended = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same as HandleKeyInput, with a swipe not yet ended acting as a key press.
    /// </summary>
    private void HandleTouchEvent(Direction dir, bool ended)
    {
        if (!ended)
        {
            PushKeyInput(dir);
        }
        else
        {
            foreach (var input in inputs)
            {
                if (input.direction == dir)
                {
                    input.ended = true;
                    break;
                }
            }
        }
    }

    public void OnResetClicked()
    {
        ResetByPlayer();
    }

    /// <summary>
    /// A player reset may show an interstitial first, then plays the reset sound and rebuilds the
    /// level.
    /// </summary>
    private void ResetByPlayer()
    {
        ShowAdmobInterstitial();
        Sounds.Instance.playFx(Sounds.Instance.reset);
        Reset();
    }

    /// <summary>
    /// Undo works only in Ready. It pops history until a Move entry is undone, so a move and every
    /// Resolved pass above it go back together: with Move, Resolved, Resolved on top, one press
    /// pops three entries and removes one step.
    /// </summary>
    public void OnRewindClicked()
    {
        if (state == State.Ready)
        {
            KillAllFreeAnimations();
            var rewindAble = false;
            while (changes.Count > 0 && !rewindAble)
            {
                var change = changes.Pop();
                // Later pops overwrite earlier restores, so the state recorded before the move is
                // what remains.
                foreach (var lvlObj in change.ChangedObjects)
                {
                    // Objects killed since then are taken back out of hades and shown again.
                    var current = world.FirstOrDefault(x => x == lvlObj.Object);
                    if (current == null)
                    {
                        current = hades.First(x => x == lvlObj.Object);
                        hades.Remove(current);
                        world.Add(current);
                        current.Object.gameObject.SetActive(true);
                    }

                    current.Object.rotation = lvlObj.Rotation;
                    current.Object.position = lvlObj.Position;
                    current.Position2D = Mathy.PositionToCoordinate(lvlObj.Position);
                    current.Active = lvlObj.Active;
                    current.GroupId = lvlObj.GroupId;

                    // Objects created by that change, such as iced lava, are removed again.
                    if (lvlObj.ChangedBy == Change.Spawn)
                    {
                        world.Remove(current);
                        Destroy(current.Object.gameObject);
                    }
                }
                rewindAble = change.Type == StateChangeType.Move;
            }
            // If the history runs out without reaching a Move entry, no step is removed.
            if (rewindAble)
            {
                score.removeStep();
                Sounds.Instance.PlayRewind();
            }
        }
    }

    /// <summary>
    /// Leaving sets Transition to block input, disables UI events, drops gestures and tweens, and
    /// stores the position for the menu; then the transition out around the duck loads the menu
    /// scene.
    /// </summary>
    public void OnGoToMenuClicked()
    {
        state = State.Transition;
        eventSystem.enabled = false;
        TouchKit.removeAllGestureRecognizers();
        DOTween.Clear();
        SceneShare.level = currentLevelNr;
        SceneShare.packId = currentPackId;
        Transition.Instance.PlayTransitionOut(Queries.GetDuckPosition3dOrZero(world) + new Vector3(0, 0.5f, 0), GoToMenu);
        Sounds.Instance.FadeMusic();
    }

    public void GoToMenu()
    {
        SceneManager.LoadScene("Menu");
    }

    public void OnScoreClick()
    {
        Achievements.Instance.ShowLeaderboard();
    }

    public void OnMuteClicked()
    {
        Sounds.Instance.toggleSound();
    }

    /// <summary>
    /// Runs 0.15 s into the intro: shows the hero that PlayIntroSequence hid and plays its Start
    /// animation.
    /// </summary>
    private void PlayDuckLand()
    {
        LevelObject hero = Queries.FindByType(LevelObjectType.Hero, world).FirstOrDefault();
        if (hero != null)
        {
            hero.Object.gameObject.SetActive(true);
            hero.Object.GetComponentInChildren<Animator>().Play("Start");
            Sounds.Instance.playFx(Sounds.Instance.duckLand);
        }
        PlayLevelNumber();
    }

    /// <summary>
    /// Shows the level number counting from 1, so index 0 appears as 1, and restarts its animation
    /// from the beginning; the tutorial level shows no number.
    /// </summary>
    private void PlayLevelNumber()
    {
        var levelText = GameObject.Find("LevelNumber");
        if (levelText != null && levelClassName != "Move1")
        {
            levelText.GetComponentInChildren<Text>().text = (currentLevelNr + 1).ToString();
            levelText.GetComponent<Animator>().Play("Display", -1, 0f);
        }
    }

    /// <summary>
    /// Plays the transition out first; SkipLevel runs when it ends.
    /// </summary>
    public void OnSkipLevelClicked()
    {
        Transition.Instance.PlayTransitionOut(Queries.GetDuckPosition3dOrZero(world) + new Vector3(0, 0.5f, 0), SkipLevel);
    }

    /// <summary>
    /// End of a transition in: input opens and game music plays; the interstitial is left out when
    /// returning to a level after a skip attempt.
    /// </summary>
    private void OnTransitionInEnded(bool afterSkip)
    {
        state = State.Ready;
        Sounds.Instance.playGameMusic();
        if (!afterSkip)
        {
            ShowAdmobInterstitial();
        }
    }

    /// <summary>
    /// Breakables leave a lavaToPit effect and everything else a lavaBurp, both at the position
    /// where the object drowned.
    /// </summary>
    private void OnDrownedInLavaEnded(Transform obj, LevelObjectType type, Vector3 pos)
    {
        if (type == LevelObjectType.Breakable)
        {
            Instantiate(lavaToPit, pos, Quaternion.identity);
        }
        else
        {
            Instantiate(lavaBurp, pos, Quaternion.identity);
        }
        DestroyMe(obj, type);
    }

    /// <summary>
    /// No ad is shown on the first eight levels (indexes 0 to 7, shown as 1 to 8) of the pack at
    /// index 0; any other pack, or level index 8 and up, shows one.
    /// </summary>
    private void ShowAdmobInterstitial()
    {
        if (GameManager.Instance.GetPackIndex(currentPackId) != 0 || currentLevelNr >= 8)
        {
            AdmobInterstitial.Instance.Show();
        }
    }

	/// <summary>
	/// Picks the frag prefab for the object's type and spawns it half a unit above the object;
	/// types without a prefab get no effect.
	/// </summary>
	private void InstantiateFragAnim(LevelObject lvlObj)
	{
		Transform fragAnim = null;
		switch (lvlObj.Type)
		{
			case LevelObjectType.Ball: fragAnim = ballFrag; break;
			case LevelObjectType.Boulder: fragAnim = boulderFrag; break;
			case LevelObjectType.Breakable: fragAnim = breakableFrag; break;
			case LevelObjectType.Fatty:
			case LevelObjectType.Hero: fragAnim = duckFrag; break; 
			case LevelObjectType.Kamikaze: fragAnim = kamikazeFrag; break; 
			case LevelObjectType.HorizontalLog:
			case LevelObjectType.VerticalLog: fragAnim = logFrag; break;
			case LevelObjectType.Olmec: fragAnim = olmecFrag; break;
			default: break;
		}
		if (fragAnim != null)
		{
			Instantiate(fragAnim, lvlObj.Position3D() - new Vector3(0, -0.5f, 0), Quaternion.identity);
		}
	}

    /// <summary>
    /// Key and swipe directions; in StartMove, Up, Down, Left and Right each select a rotation axis
    /// and a pivot offset.
    /// </summary>
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right,
        None
    }

    /// <summary>
    /// Ready accepts moves, Moving covers animations and Resolve passes, and Transition ignores new
    /// input.
    /// </summary>
    public enum State
    {
        Ready,
        Moving,
        Transition
    }
}
