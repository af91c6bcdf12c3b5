// The scene the Unity editor would hold: every object, component and inspector field the game's
// scripts read. Art is blank (sprites without images). Templates sit under an inactive holder.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A click target for scene buttons (NGUI's UIButton onClick): runs the action on OnClick.
/// </summary>
public class ButtonAction : MonoBehaviour
{
    /// <summary>
    /// Left null, a click does nothing.
    /// </summary>
    public Action onClick;

    void OnClick()
    {
        onClick?.Invoke();
    }
}

public class Scene
{
    public GameObject templates;
    public GameController gameController;
    public TutorialController tutorial;
    public Board board;
    public MainViewManager views;
    public MainMenuView mainMenu;
    public GameView gameView;
    public TutorialView tutorialView;
    public TimeLeftLabel timeLeft;
    public PopupStack popups;
    public ThemeController themes;
    public BannerController banner;
    public ShopManager shop;
    /// <summary>
    /// Every top-level object in creation order; Build activates them in this order, except for the
    /// templates holder.
    /// </summary>
    public readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>
    /// Builds every object inactive, wires the fields, then activates the roots in an order that
    /// gives each Awake/OnEnable the instances it reads. Start runs on the next frame.
    /// </summary>
    public static Scene Build(string shopConfig)
    {
        var s = new Scene();
        // The templates holder is never activated, so the popup and tile templates under it stay
        // inactive.
        s.templates = s.Root("Templates");

        var popupGo = s.Root("PopupStack");
        s.popups = popupGo.AddComponent<PopupStack>();
        s.popups.popupParent = Go("Open", popupGo).transform;
        s.BuildPopupTemplates();

        var music = s.Root("Music");
        // The music controller's button sound comes from an AudioSource on the same object.
        music.AddComponent<MusicController>().buttonSound = music.AddComponent<AudioSource>();

        s.themes = s.Root("Themes").AddComponent<ThemeController>();
        s.themes.themes.Add(Theme(new Color(0.2f, 0.6f, 0.9f, 1f), new Color(0.9f, 0.4f, 0.2f, 1f), new Color(1f, 1f, 1f, 1f)));
        s.themes.themes.Add(Theme(new Color(0.3f, 0.8f, 0.4f, 1f), new Color(0.8f, 0.2f, 0.5f, 1f), new Color(0.9f, 0.9f, 0.8f, 1f)));
        s.themes.themes.Add(Theme(new Color(0.6f, 0.4f, 0.9f, 1f), new Color(0.9f, 0.8f, 0.2f, 1f), new Color(0.8f, 0.9f, 1f, 1f)));

        var analytics = s.Root("Analytics");
        analytics.AddComponent<AnaliticsManager>();
        analytics.AddComponent<GameAnalyticsManager>();

        // The GameController object lives in the game view (it runs only while a game is shown);
        // it is parented there below, before the menu so its Awake comes first. It stays inactive
        // until its fields are wired, as a scene's objects wake with theirs set.
        var gcGo = new GameObject("GameController");
        // This object is not a root, so it is activated by hand once its fields are wired.
        gcGo.SetActive(false);
        var gc = s.gameController = gcGo.AddComponent<GameController>();
        var tc = s.tutorial = gcGo.AddComponent<TutorialController>();
        gc.wrongTileEffect = Audio("WrongTileEffect", gcGo);
        gc.playerMoveEffect = Audio("PlayerMoveEffect", gcGo);
        gc.saveMeUsed = Audio("SaveMeUsedEffect", gcGo);
        gc.gameEvent = Trigger("GameEvent", gcGo, "");
        tc.gameController = gc;
        tc.tutorialEvent = Trigger("TutorialEvent", gcGo, "");
        tc.bestScoreEffect = Audio("TutorialBestEffect", gcGo);

        var shopGo = s.Root("ShopManager");
        s.shop = shopGo.AddComponent<ShopManager>();
        // The shop reads its configuration from a TextAsset built from the text Host passes in.
        s.shop.config = new TextAsset(shopConfig);
        s.shop.analiticsEventTriggerPrePurchase = Trigger("PrePurchaseEvent", shopGo, "Shop:Purchase:Start");
        s.shop.analiticsEventTriggerAfterPurchase = Trigger("AfterPurchaseEvent", shopGo, "Shop:Purchase:Complete");
        s.shop.purchasedEffect = Audio("PurchasedEffect", shopGo);

        var adsGo = s.Root("UnityAds");
        var ads = adsGo.AddComponent<UnityAdsController>();
        ads.androidAppId = "1000001";
        ads.iosAppId = "1000002";
        ads.testMode = true;
        ads.adMobAndroidId = "ca-app-pub-0000000000000000/1000000003";
        ads.adMobIosId = "ca-app-pub-0000000000000000/1000000004";
        ads.adsVideoNonRewardableShow = Trigger("VideoNonRewardable", adsGo, "Ads:Video:NonRewardable");
        ads.adsVideoRewardableShow = Trigger("VideoRewardable", adsGo, "Ads:Video:Rewardable");
        ads.adsForcedRewardableShow = Trigger("ForcedRewardable", adsGo, "Ads:Video:Forced");

        s.banner = s.Root("Banner").AddComponent<BannerController>();
        s.banner.adMobAndroidId = "ca-app-pub-0000000000000000/1000000001";
        s.banner.adMobIosId = "ca-app-pub-0000000000000000/1000000002";

        s.Root("Share").AddComponent<ShareController>();
        s.Root("Social").AddComponent<SocialManager>();
        s.Root("Facebook").AddComponent<FacebookController>();

        var loggerGo = s.Root("Logger");
        var logger = loggerGo.AddComponent<Logger>();
        loggerGo.AddComponent<DeveloperController>();
        var logPanel = Go("LogPanel", loggerGo);
        logPanel.AddComponent<UIPanel>();
        logger.label = Label("LogLabel", Go("LogScroll", logPanel));
        // The log panel starts hidden, so Render prints a log section only after something
        // activates it.
        logPanel.SetActive(false);

        // The back button is given the quit popup's template object as its exit popup.
        s.Root("BackButton").AddComponent<BackButtonController>().exitGameObjectPopup = s.popups.quitPopup;
        s.Root("ScreenOrientation").AddComponent<ScreenOrientationFix>();

        var ui = s.Root("UI");
        var bg = View("Background", ui);
        bg.AddComponent<UIGradientTexture>();
        bg.AddComponent<UIThemeUpdater>().updateProperty = ThemeUpdateFlag.gradient1;
        var frame = View("Frame", ui);
        var frameSprite = frame.AddComponent<UIIngameFrame>();
        // The frame's border size is a private field, so it is set through reflection.
        typeof(UIIngameFrame).GetField("mBorderSize", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(frameSprite, 8);
        frame.AddComponent<UIThemeUpdater>().updateProperty = ThemeUpdateFlag.color1;

        var viewsGo = Go("Views", ui);
        s.views = viewsGo.AddComponent<MainViewManager>();
        var gameGo = View("Game", viewsGo);
        // Parenting the GameController under the game view before the menu is created puts it
        // ahead of the menu among the views' children.
        gcGo.transform.parent = gameGo.transform;
        var menuGo = View("MainMenu", viewsGo);
        var passedGo = View("TutorialPassed", viewsGo);
        s.views.mainMenuView = menuGo;
        s.views.gameView = gameGo;
        s.views.tutorialView = passedGo;
        s.views.defaultView = menuGo;

        s.BuildMainMenu(menuGo);
        s.BuildGameView(gameGo);
        // This sets only the object's own flag. Its ancestors are still inactive, so it wakes when
        // the UI root is activated below.
        gcGo.SetActive(true);

        s.tutorialView = passedGo.AddComponent<TutorialView>();
        s.tutorialView.tutorialEvent = Trigger("TutorialEvent", passedGo, "");

        // Keeps the protected data while the game view is hidden; activated after the UI, so the
        // GameController it loads into has had its Awake.
        s.Root("UserPrefs").AddComponent<UserPrefs>();

        // Roots are activated in creation order, and each activation wakes that whole subtree
        // before the next root.
        foreach (var root in s.roots)
        {
            if (root != s.templates)
            {
                root.SetActive(true);
            }
        }
        return s;
    }

    void BuildMainMenu(GameObject menuGo)
    {
        var mm = mainMenu = menuGo.AddComponent<MainMenuView>();
        mm.playBackground = Sprite("PlayBackground", menuGo);
        mm.iconEndless = Sprite("IconEndless", menuGo).gameObject;
        mm.iconTimed = Sprite("IconTimed", menuGo).gameObject;
        var endless = Toggle("Endless", menuGo);
        var timed = Toggle("Timed", menuGo);
        mm.endlessToggle = endless;
        mm.timedToggle = timed;
        // Each toggle change forwards the toggle's current value to the menu's selection method.
        EventDelegate.Add(endless.onChange, () => mm.SelectEndless(endless.value));
        EventDelegate.Add(timed.onChange, () => mm.SelectTimed(timed.value));
        mm.initAfterTutorial = Go("InitAfterTutorial", menuGo);
        // The after-tutorial part of the menu starts hidden.
        mm.initAfterTutorial.SetActive(false);
        Button("Play", menuGo, mm.OnGameView);

        Label("BestEndless", menuGo).gameObject.AddComponent<BestEndlessScoreLabel>();
        Label("BestTimed", menuGo).gameObject.AddComponent<BestTimedScoreLabel>();
        var lang = Go("Lang", menuGo).AddComponent<LangSwitcher>();
        lang.langLabel = Label("LangLabel", lang.gameObject);
        var bottom = Go("BottomPanel", menuGo).AddComponent<BottomPanelController>();
        bottom.grid = Go("Grid", bottom.gameObject).AddComponent<UIGrid>();
        bottom.analiticsEventTrigger = Trigger("RateUsEvent", bottom.gameObject, "RateUs:MainMenu");
    }

    void BuildGameView(GameObject gameGo)
    {
        var gv = gameView = gameGo.AddComponent<GameView>();
        var gc = gameController;
        var tc = tutorial;

        var header = Go("HudHeader", gameGo);
        gc.hudHeader = header;
        gv.lblScore1 = Label("Score", header);
        gv.lblScore1.gameObject.AddComponent<PointLabel>().label = gv.lblScore1;
        gv.lblScore2 = Label("ScoreShadow", header);
        gv.lblScore2.gameObject.AddComponent<PointLabel>().label = gv.lblScore2;
        var moves = Label("Moves", header);
        moves.gameObject.AddComponent<MovesMadeLabel>().label = moves;
        gv.bestScoreLbl = Label("Best", Go("BestHolder", header));
        gv.crown = Sprite("Crown", header).gameObject;
        // The crown starts invisible.
        gv.crown.GetComponent<UISprite>().alpha = 0f;
        var pause = Button("Pause", header, gv.Pause);
        pause.AddComponent<UIPauseButtonScale>().isPauseButton = true;
        gv.bestScoreEffect = Audio("BestScoreEffect", gameGo);
        // Both curves are straight lines from 0 to 1.
        gv.animCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        gv.crownCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        gv.timeBonus = Sprite("TimeBonus", gameGo).gameObject;
        gv.timeBonusLbl = Label("TimeBonusLabel", gv.timeBonus);
        // The time bonus starts hidden.
        gv.timeBonus.SetActive(false);

        var hud = Go("HudTutorial", gameGo);
        gc.hudTutorial = hud;
        tc.titleLabel = Label("TutorialTitle", hud);
        tc.messageLabel = Label("TutorialMessage", hud);
        tc.greatLabel = Label("Great", hud);
        // The "Great" label scales up from zero when its tween is enabled.
        Tween<TweenScale>(tc.greatLabel.gameObject, 0.3f).from = Vector3.zero;
        var skip = Button("SkipTutorial", hud, gv.OnSkipButton);
        // The skip button fades in from alpha 0 when its tween is enabled.
        tc.skipTutorialBtn = Tween<TweenAlpha>(skip, 0.3f);
        tc.skipTutorialBtn.from = 0f;
        gv.skipTutorialBtn = skip;
        var tapHold = Sprite("TapHoldHint", hud).gameObject;
        tc.tapHoldScale = Tween<TweenScale>(tapHold, 0.6f);
        tc.tapHoldScale.to = 1.3f * Vector3.one;
        tc.tapHoldAlpha = Tween<TweenAlpha>(tapHold, 0.6f);
        tc.tapHoldAlpha.to = 0f;
        // Four hint sprites are created, each with its own scale and alpha tween, and are added to
        // the hints list in order.
        for (int i = 0; i < 4; i++)
        {
            var hint = Sprite("Hint" + i, hud).gameObject;
            var h = new TutorialController.Hints();
            h.tScale = Tween<TweenScale>(hint, 0.2f);
            h.tAlpha = Tween<TweenAlpha>(hint, 0.2f);
            tc.hints.Add(h);
        }

        var timeGo = Go("TimeLabel", gameGo);
        var tl = timeLeft = timeGo.AddComponent<TimeLeftLabel>();
        tl.label = Label("Time", timeGo);
        // The time text is hidden in Endless; the message shows in the same label in both modes.
        gc.timeLabel = tl.label.gameObject;
        tl.labelScale = Tween<TweenScale>(tl.label.gameObject, 0.3f);
        tl.labelScale.from = Vector3.zero;
        var border = Sprite("MessageBorder", timeGo).gameObject;
        tl.border = Tween<TweenAlpha>(border, 0.3f);
        tl.messageEffect = Audio("MessageEffect", timeGo);
        // The message border starts hidden, so Render prints no message line until it is shown.
        border.SetActive(false);

        var boardGo = Go("Board", gameGo);
        boardGo.AddComponent<UIPanel>();
        var board = this.board = boardGo.AddComponent<Board>();
        board.tileParent = Go("Tiles", boardGo);
        // The tile prefab sits under the inactive templates holder, so the prefab itself never
        // appears on the board.
        board.tilePrefab = TileTemplate(templates);
        board.lineBurnEffect = Audio("LineBurnEffect", boardGo);
        board.lineShiftEffect = Audio("LineShiftEffect", boardGo);
        gc.board = board;
        tc.board = board;
    }

    static GameObject TileTemplate(GameObject holder)
    {
        var go = Go("Tile", holder);
        var tile = go.AddComponent<Tile>();
        tile.freeCellSprite = Sprite("Free", go);
        tile.movableCellSprite = Sprite("Movable", go);
        // The movable sprite starts invisible, so Render prints such a tile as '.' until its alpha
        // reaches 0.5.
        tile.movableCellSprite.alpha = 0f;
        var occupied = Go("Occupied", go);
        tile.occupiedScale = Tween<TweenScale>(occupied, 0.2f);
        tile.occupiedScale.from = Vector3.zero;
        tile.occupiedCellSprite = Sprite("OccupiedSprite", occupied);
        var player = Go("Player", go);
        tile.playerScale = Tween<TweenScale>(player, 0.3f);
        tile.playerScale.from = Vector3.zero;
        tile.playerCellSprite = Sprite("PlayerSprite", player);
        tile.arrowsRoot = Go("Arrows", go);
        // Eight arrow sprites are created invisible and added to arrowList in this order.
        foreach (var n in new[] { "A(1;2)", "A(2;1)", "A(2;-1)", "A(1;-2)", "A(-1;-2)", "A(-2;-1)", "A(-2;1)", "A(-1;2)" })
        {
            var arrow = Sprite(n, tile.arrowsRoot);
            arrow.alpha = 0f;
            tile.arrowList.Add(arrow);
        }
        return go;
    }

    void BuildPopupTemplates()
    {
        // The out parameter stores the popup's object in its PopupStack slot, and the component
        // comes back for wiring.
        var sm = Template<SaveMePopup>("SaveMePopup", out popups.saveMePopup);
        sm.animatorPopup = sm.gameObject.AddComponent<Animator>();
        sm.score = Label("Score", sm.gameObject);
        sm.bestScore = Label("Best", sm.gameObject);
        sm.saveMeEndlessEvent = Trigger("SaveMeEndlessEvent", sm.gameObject, "SaveMe:Endless");
        sm.saveMeTimedEvent = Trigger("SaveMeTimedEvent", sm.gameObject, "SaveMe:Timed");

        var ge = Template<GameEndPopup>("GameEndPopup", out popups.gameEndPopup);
        ge.animationPopup = ge.gameObject.AddComponent<Animator>();
        ge.advertismentTrigger = ge.gameObject.AddComponent<AdvertisementTrigger>();
        ge.scorePart = Go("ScorePart", ge.gameObject);
        ge.score = Label("Score", ge.scorePart);
        ge.bestScore = Label("Best", ge.scorePart);
        ge.newRecord = Go("NewRecord", ge.gameObject);
        ge.newRecordLbl = Label("NewRecordScore", ge.newRecord);
        ge.shareEndlessEvent = Trigger("ShareEndlessEvent", ge.gameObject, "Share:Endless");
        ge.shareTimedEvent = Trigger("ShareTimedEvent", ge.gameObject, "Share:Timed");

        var pp = Template<PausePopup>("PausePopup", out popups.pausePopup);
        pp.animatorPopup = pp.gameObject.AddComponent<Animator>();
        pp.bestScore = Label("Best", pp.gameObject);

        var ep = Template<ErrorPopup>("ErrorPopup", out popups.errorPopup);
        ep.animatorPopup = ep.gameObject.AddComponent<Animator>();
        ep.label = Label("Text", ep.gameObject);

        var qp = Template<QuitPopup>("QuitPopup", out popups.quitPopup);
        qp.animatorPopup = qp.gameObject.AddComponent<Animator>();

        var rp = Template<RateUsPopup>("RateUsPopup", out popups.rateUsPopup);
        rp.animatorPopup = rp.gameObject.AddComponent<Animator>();
        rp.score = Label("Score", rp.gameObject);
        rp.bestScore = Label("Best", rp.gameObject);
        rp.analiticsEventTrigger = Trigger("RateUsEvent", rp.gameObject, "RateUs:Popup");

        var sp = Template<ShopPopup>("ShopPopup", out popups.shopPopup);
        sp.animatorPopup = sp.gameObject.AddComponent<Animator>();
        sp.priceLabel = Label("Price", sp.gameObject);

        var cp = Template<ConfirmPopup>("ConfirmPopup", out popups.confirmPopup);
        var confirm = cp.gameObject;
        cp.lblTitle = Label("Title", confirm);
        cp.lblText = Label("Text", confirm);
        cp.timer = Label("Timer", confirm);
        cp.timerSprite = Sprite("TimerSprite", confirm);
        cp.buttonYesIcon = Sprite("YesIcon", confirm).gameObject;
        // The Label call creates a child of YesText, so its parent's object is the YesText sprite
        // object itself; the same holds for CancelText below.
        cp.buttonYesText = Label("Label", Sprite("YesText", confirm).gameObject).transform.parent.gameObject;
        cp.buttonCancelIcon = Sprite("CancelIcon", confirm).gameObject;
        cp.buttonCancelText = Label("Label", Sprite("CancelText", confirm).gameObject).transform.parent.gameObject;

        // The blocker popup needs no fields, so only its slot is filled.
        Template<BlockerPopup>("BlockerPopup", out popups.blockerPopup);
    }

    T Template<T>(string name, out GameObject slot) where T : Popup
    {
        // Popup templates are panels under the inactive templates holder.
        slot = View(name, templates);
        return slot.AddComponent<T>();
    }

    GameObject Root(string name)
    {
        // Roots are created inactive and recorded, so Build can wire everything before any of them
        // wakes.
        var go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    static ThemeData Theme(Color c1, Color c2, Color c3)
    {
        // The gradient runs from c1 through c3 at its midpoint to c2.
        var keys = new[] { new GradientColorKey(c1, 0f), new GradientColorKey(c3, 0.5f), new GradientColorKey(c2, 1f) };
        return new ThemeData { color1 = c1, color2 = c2, color3 = c3, gradient1 = new Gradient { colorKeys = keys } };
    }

    public static GameObject Go(string name, GameObject parent)
    {
        var go = new GameObject(name);
        // A new object is active by itself but stays inactive in the hierarchy while any ancestor
        // is inactive.
        go.transform.parent = parent.transform;
        return go;
    }

    static GameObject View(string name, GameObject parent) => Go(name, parent).AddComponent<UIPanel>().gameObject;

    static UISprite Sprite(string name, GameObject parent) => Go(name, parent).AddComponent<UISprite>();

    static UILabel Label(string name, GameObject parent) => Go(name, parent).AddComponent<UILabel>();

    static UIToggle Toggle(string name, GameObject parent)
    {
        var go = Go(name, parent);
        go.AddComponent<UISprite>();
        var toggle = go.AddComponent<UIToggle>();
        // Both menu toggles share group 1, which in NGUI makes them exclusive, so turning one on
        // turns the other off.
        toggle.group = 1;
        return toggle;
    }

    static GameObject Button(string name, GameObject parent, Action onClick)
    {
        var go = Go(name, parent);
        go.AddComponent<UISprite>();
        go.AddComponent<ButtonAction>().onClick = onClick;
        return go;
    }

    static T Tween<T>(GameObject go, float duration) where T : UITweener
    {
        var t = go.AddComponent<T>();
        t.duration = duration;
        // Tweens start disabled, so none counts as busy in Host.IsBusy until the game enables it.
        t.enabled = false;
        return t;
    }

    static AudioSource Audio(string name, GameObject parent) => Go(name, parent).AddComponent<AudioSource>();

    static AnaliticsEventTrigger Trigger(string name, GameObject parent, string eventName)
    {
        var t = Go(name, parent).AddComponent<AnaliticsEventTrigger>();
        // The analytics event name is fixed here, and the empty names given to the game and
        // tutorial triggers are passed unchanged.
        t.eventName = eventName;
        return t;
    }
}
