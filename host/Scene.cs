// The start: builds the scene Unity would load (JOBS.md 1.1, 1.5): the managers, the UI root with its Animator,
// one child per panel key, and plain objects of the declared type in every serialized reference, as a scene file would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scene in code from three tables. Panels names the child panels under the UI root,
/// Prefabs names the fields that get a registered prefab instead of a child, and Values gives
/// hand-made values for "DeclaringClass.field" keys. Load creates the objects inactive, fills their
/// empty serialized fields through Fill and Make, and switches them on last. Load can run again, as
/// Program's level-load handler does, because it clears the shared table first.
/// </summary>
public static class Scene
{
    /// <summary>Every panel key the scripts look up, with the class the scene gives it.</summary>
    public static readonly Dictionary<string, Type> Panels = new Dictionary<string, Type>
    {
        ["SignUpLogin"] = typeof(SignUpLoginController), ["SignUpForm"] = typeof(SignUpFormController),
        ["LoginOptions"] = typeof(LoginOptionsController), ["LoginForm"] = typeof(LoginFormController),
        ["ForgotPassword"] = typeof(ForgotPassword), ["ChangePassword"] = typeof(ChangePassword),
        ["EditProfile"] = typeof(SignUpFormController), ["ProfilePicEditor"] = typeof(ProfilePicEditor),
        ["LetsGetStarted"] = typeof(LetsGetStartedController), ["MenuOptions"] = typeof(MenuOptionsController),
        ["Settings"] = typeof(SettingsController), ["Shop"] = typeof(ShopController),
        ["Categories"] = typeof(CategoryMenuController), ["Question"] = typeof(QuestionController),
        ["QA"] = typeof(QAController), ["QAResult"] = typeof(QAResultController),
        ["CommentWall"] = typeof(CommentWallController), ["ProfilePopUp"] = typeof(UserPopUpController),
        ["YourDilemma"] = typeof(YourDilemmaController), ["Question Creator"] = typeof(QuestionCreatorController),
        ["MediaUploader"] = typeof(MediaUploadController), ["SavedQuestion"] = typeof(SavedQuestionController),
        ["CreatedQuestions"] = typeof(CreatedQuestionsController), ["AnsweredQuestions"] = typeof(AnsweredQuestionsController),
        ["UserProfile"] = typeof(UserProfileController), ["OtherProfile"] = typeof(OtherUserProfile),
        ["FeedPanel"] = typeof(FeedController), ["SearchPanel"] = typeof(SearchPanelController),
        ["Followers"] = typeof(FollowerPanelController), ["Followings"] = typeof(FollowingPanelController),
        ["FriendsList"] = typeof(FBFriendsList),
        ["Calendar"] = typeof(CalendarController), ["GenderSelection"] = typeof(GenderSelection),   // pickers reached by Instance
        ["FTUE-ChooseDisplayName"] = typeof(FTUEDisplayName), ["FTUE-StartTutorial"] = typeof(FTUETutorial),
        ["FTUE-Tutorial1"] = typeof(FTUETutorial), ["FTUE-Tutorial3"] = typeof(FTUETutorial),
        ["FTUE-Tutorial4"] = typeof(FTUETutorial), ["FTUE-Tutorial5"] = typeof(FTUETutorial),
        ["FTUE-Tutorial6"] = typeof(FTUETutorial), ["FTUE-Tutorial7"] = typeof(FTUETutorial),
        ["SplashScreen"] = typeof(SplashScreenController),
    };

    /// <summary>Prefab fields (instantiated by the scripts) and the component their prefab carries.</summary>
    static readonly Dictionary<string, Type> Prefabs = new Dictionary<string, Type>
    {
        ["prefabUser"] = typeof(UserItemController), ["prefabMessage"] = typeof(MessageItemController),
        ["prefabQuestion"] = typeof(QuestionItemController), ["commentPrefab"] = typeof(CommentController),
        ["catgeoryItemPrefab"] = typeof(CategoryItemController), ["statControllerPrefab"] = typeof(StatController),
        ["choicePrefab"] = typeof(AnswerController), ["choicesGridPrefab"] = typeof(GridLayoutGroup),
    };

    /// <summary>Scene values the scripts need beyond plain objects.</summary>
    static readonly Dictionary<string, Func<object>> Values = new Dictionary<string, Func<object>>
    {
        ["Game.androidAppVersion"] = () => Environment.GetEnvironmentVariable("ASKSTEVE_APP_VERSION") ?? "1.0.0",
        ["Game.targetFPS"] = () => 30,
        ["IAP.items"] = () => new[] { Item(1, "mocash_500", 500, 0.99f), Item(2, "mocash_1200", 1200, 1.99f) },
        ["UIController.backButton"] = () => { var b = Child<TweenCanvasGroupAlpha>(current, "backButton"); b.gameObject.AddComponent<Button>(); Fill(b, 1); return b; },
        ["MenuOptionsController.buttons"] = () => Children(4, "button"),
        ["YourDilemmaController.buttons"] = () => Children(4, "button"),
        ["IAP.question"] = () => Enumerable.Range(1, 4).Select(id => Item(id, "video_question_" + id, 0, 0.99f)).ToArray(),
        // each list has its own question-row prefab, of its kind
        ["CreatedQuestionsController.prefabQuestion"] = () => QuestionRow(QuestionItemController.QuestionItemType.Created),
        ["AnsweredQuestionsController.prefabQuestion"] = () => QuestionRow(QuestionItemController.QuestionItemType.Answered),
        ["QuestionCreatorController.buttonGroup"] = () => Enumerable.Range(0, 3).Select(i => Child<TweenableObjectsController>(current, "buttonGroup" + i)).ToList(),
        ["QuestionCreatorController.fields"] = () => Enumerable.Range(0, 4).Select(i => Child<InputField>(current, "field" + i)).ToList(),
        ["QuestionCreatorController.inputText"] = () => Enumerable.Repeat("", 4).ToList(),
        ["QuestionCreatorController.limitLabel"] = () => Enumerable.Range(0, 4).Select(i => Child<Text>(current, "limitLabel" + i)).ToList(),
        ["AlertController.defaultMessagePanel"] = () => { var panel = Children(1, "defaultMessagePanel")[0]; panel.SetActive(false); return panel; },
        ["AlertController.createdQuestionPopUpMessage"] = () => "Your question is in! It cost you [Cash].",
        ["AlertController.freeCreateMessage"] = () => "Your question is in! It was free.",
        ["AlertController.questionUnderReviewMessage"] = () => "Your question in [Topic] is still being reviewed.",
        ["AskStevePromotionController.promos"] = () => new List<AskStevePromoObject> { Promo(current) },
        ["FBFriendsList.pagination"] = () => new Paginate { currentPage = 1, perPage = 10 },
        // a category tile is a button; its Animator's "Unlock" clip ends with the OnAnimatorCallback event; its lock icon starts hidden
        ["CategoryItemController.animator"] = () => { current.AddComponent<Button>(); var a = current.AddComponent<Animator>(); a.clipEvents.Add("OnAnimatorCallback"); return a; },
        ["CategoryItemController.lockIcon"] = () => { var go = new GameObject("lockIcon"); go.transform.SetParent(current.transform); go.SetActive(false); return go; },
        // the selected category's icon flies in from the tapped tile's position
        ["SelectedCategoryController.tweenableRect"] = () => Child(current, "tweenableRect", typeof(TweenTransformPosition)),
        // texts the scene gives the alerts and the report panel
        ["AlertController.notEnoughMoCashToUnlock"] = () => "You need [value] CA$H to unlock [Category].",
        ["AlertController.earnMoCashMessage"] = () => "You earned [value] CA$H!",
        ["ReportPanel.reportSuceeded"] = () => "Thank you! The question has been reported.",
        ["AlertController.initialMessages"] = () => new List<string> { "Here's your daily gift!" },
        ["AlertController.alertPopUp"] = () => Enum.GetValues(typeof(AlertType)).Cast<object>().Select(t => Child<TweenableObjectsController>(current, "alert" + t)).ToArray(),
    };

    /// <summary>
    /// One component per exact type, handed to every serialized field of that type instead of a new
    /// child. This is how references to the game, IAP and UI managers, the singleton controllers,
    /// the first panel of each class and the root Animator all end up on the scene's single
    /// objects. A field declared as a base class of a shared type does not match and gets a fresh
    /// child.
    /// </summary>
    static readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
    /// <summary>
    /// The GameObject of the component Fill is filling, set before each field's value is made so
    /// that Values entries, Children and Promo can parent what they create under it. It is null
    /// when the target is not a component.
    /// </summary>
    static GameObject current;
    /// <summary>
    /// A 1x1 sprite made anew by each Load and given to every Sprite field; its texture goes to
    /// every Texture and Texture2D field.
    /// </summary>
    static Sprite blank;

    public static GameObject Root { get; private set; }

    /// <summary>Builds the scene; every Awake runs before the first frame, as Unity loads a scene.</summary>
    public static void Load()
    {
        // Cleared so that a reload does not hand out components of the previous scene.
        shared.Clear();
        blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);

        // The managers and the UI root are created inactive, so their fields can be filled before
        // their scripts start. They are switched on at the end of Load, in the order game manager,
        // IAP manager, UI root.
        var game = new GameObject("GameManager");
        game.SetActive(false);
        shared[typeof(Game)] = game.AddComponent<Game>();
        game.AddComponent<RequestRefreshTokenController>();
        var iap = new GameObject("IAPManager");
        iap.SetActive(false);
        shared[typeof(IAP)] = iap.AddComponent<IAP>();
        ((IAP)shared[typeof(IAP)]).debug = false;

        // the analytics handler is not in the scene: DeltaDnaHandler.Instance instantiates it from Resources/System
        var ddna = new GameObject("DeltaDnaHandler");
        Resources.Register("System/DeltaDnaHandler", ddna);
        ddna.AddComponent<DeltaDnaHandler>();

        Root = new GameObject("UI");
        Root.SetActive(false);
        shared[typeof(UIController)] = Root.AddComponent<UIController>();
        // The root Animator carries the "UpdateStateCallback" clip event and is put in shared.
        // Every Animator field filled later gets this same Animator unless a Values entry builds
        // its own, as the category tile's does.
        var anim = Root.AddComponent<Animator>();
        anim.clipEvents.Add("UpdateStateCallback");
        shared[typeof(Animator)] = anim;
        // These six controllers are direct children of the root, named after their class, and are
        // shared, so Make never builds a second copy of any of them.
        foreach (var type in new[] { typeof(AlertController), typeof(LoadingController), typeof(SteveAvatarController), typeof(ReportPanel), typeof(AskStevePromotionController), typeof(AskSteveController) })
            shared[type] = Child(Root, type.Name, type);
        foreach (var panel in Panels)
        {
            // Each panel gets its dictionary key in its "key" field. Where one class serves
            // several keys (SignUpFormController for SignUpForm and EditProfile, FTUETutorial for
            // seven tutorial keys), only the first one enumerated becomes the shared one that
            // fields of that type receive.
            var c = Child(Root, panel.Key, panel.Value);
            Serialized.Set(c, "key", panel.Key);
            if (!shared.ContainsKey(panel.Value)) shared[panel.Value] = c;
        }
        // The avatar controller is not in Panels, so its key is set here by hand.
        Serialized.Set(shared[typeof(SteveAvatarController)], "key", "Avatar");
        // the shop holds one row per item of IAP.items
        for (int id = 0; id < 2; id++)
        {
            // Two rows, ids 0 and 1, one for each of the two entries the IAP.items value produces,
            // so a change in the item count needs this bound changed too. The rows are filled at
            // depth 1, so below them one fewer level of nested components is made than below the
            // depth-0 managers.
            var row = Child(Root.transform.Find("Shop").gameObject, "item" + id, typeof(IAPItemController));
            Serialized.Set(row, "id", id);
            Fill(row, 1);
        }
        // the answers, results and comment wall are parts of the question panel, shown with it
        foreach (var part in new[] { "QA", "QAResult", "CommentWall" })
        {
            // GetComponent<SelectableGroup> requires the QA, QAResult and CommentWall controllers
            // to derive from SelectableGroup; otherwise group is null and the next line throws.
            var group = Root.transform.Find(part).GetComponent<SelectableGroup>();
            group.transform.SetParent(Root.transform.Find("Question"));
            group.dontDisableOnInit = true;
        }
        // Shared components are filled at depth 0, which leaves room for three levels of made
        // components below each one.
        foreach (var c in shared.Values.Distinct().ToList()) Fill(c, 0);
        // Catches TweenableGroups that are not shared, such as a later panel of an already shared
        // class or a group made during the previous step, and fills them at depth 0. The true
        // argument takes in inactive objects, which at this point is every object under the
        // inactive root. Fields already set are skipped, so groups filled before only get what was
        // left empty. A panel that is neither shared nor a TweenableGroup stays unfilled.
        foreach (var c in Root.GetComponentsInChildren<TweenableGroup>(true).Where(g => !shared.ContainsValue(g))) Fill(c, 0);
        // Every SelectableGroup is hidden, including the three parts moved under Question, and
        // only the splash screen is switched back on. It is therefore the one panel visible when
        // the root becomes active.
        foreach (var c in Root.GetComponentsInChildren<SelectableGroup>(true)) c.gameObject.SetActive(false);
        shared[typeof(SplashScreenController)].gameObject.SetActive(true);

        game.SetActive(true);
        iap.SetActive(true);
        Root.SetActive(true);
    }

    /// <summary>
    /// Sets the fields by name through Serialized.Set rather than by assignment. The display name
    /// comes from the value: 500 gives "500 CA$H".
    /// </summary>
    static IAPItems Item(int id, string androidId, int value, float price)
    {
        var item = new IAPItems();
        Serialized.Set(item, "id", id);
        Serialized.Set(item, "androidId", androidId);
        Serialized.Set(item, "name", value + " CA$H");
        Serialized.Set(item, "value", value);
        Serialized.Set(item, "price", price);
        return item;
    }

    /// <summary>Plain child objects of the object being filled (the buttons a tutorial dim lifts one of, a hidden panel).</summary>
    static GameObject[] Children(int count, string name) => Enumerable.Range(0, count).Select(i =>
    {
        // Children are named by appending the index, so Children(4, "button") gives button0 to
        // button3 under current. Only Fill sets current before calling a Values entry, so this
        // works only from there.
        var go = new GameObject(name + i);
        go.transform.SetParent(current.transform);
        return go;
    }).ToArray();

    /// <summary>The promotion overlay, hidden until the promotion controller shows it.</summary>
    static AskStevePromoObject Promo(GameObject parent)
    {
        // The overlay is filled at depth 1 while still active and hidden only afterwards.
        var promo = Child<AskStevePromoObject>(parent, "promo");
        Fill(promo, 1);
        promo.gameObject.SetActive(false);
        return promo;
    }

    static T Child<T>(GameObject parent, string name) where T : Component => (T)Child(parent, name, typeof(T));

    static Component Child(GameObject parent, string name, Type type)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        // BaseTweenable cannot be added directly, so the canvas-group alpha tween takes its place.
        if (type == typeof(BaseTweenable)) type = typeof(TweenCanvasGroupAlpha);
        // Walks from the requested type up to MonoBehaviour looking for Tweenable<TValue,
        // TTarget>. TTarget is added to the object first, unless RectTransform is assignable to it
        // (Transform, RectTransform and their bases), since the object already has a transform.
        for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Tweenable<,>))
            {
                var needs = t.GetGenericArguments()[1];
                if (!needs.IsAssignableFrom(typeof(RectTransform))) go.AddComponent(needs);
                // A tween whose value type is float gets "to" set to 1 and "time" to 0.1 and
                // returns here, before the generic path below.
                if (t.GetGenericArguments()[0] == typeof(float)) { var c = go.AddComponent(type); Serialized.Set(c, "to", 1f); Serialized.Set(c, "time", 0.1f); return c; }
            }
        var component = go.AddComponent(type);
        // Other tweens get only the 0.1 time.
        if (component is BaseTweenable) Serialized.Set(component, "time", 0.1f);
        // A ScrollRect gets a Scrollbar child as its horizontal scrollbar, so that reference is
        // never left null.
        if (component is ScrollRect scroll) scroll.horizontalScrollbar = Child<Scrollbar>(go, "scrollbar");
        return component;
    }

    /// <summary>Fills the serialized fields left empty with plain objects of their declared type.</summary>
    static void Fill(object target, int depth)
    {
        // Walks the target's class and each base, one level at a time through DeclaredOnly, so
        // private fields of script base classes are reached too. It stops at the first class from
        // GameObject's assembly, leaving engine base classes untouched.
        for (var t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Follows Unity's serialization rule: public or marked [SerializeField], not
                // readonly and not [NonSerialized].
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                object value = f.GetValue(target);
                // A field counts as set when it holds a non-empty collection, a non-empty string
                // or any other non-null value. Value types box to non-null, so int, float, bool
                // and struct fields are never touched. Empty arrays, lists and strings are made
                // again on every Fill of the target.
                if (value is ICollection a ? a.Count > 0 : value is string s ? s.Length > 0 : value != null) continue;
                current = (target as Component)?.gameObject;
                // Values keys use the declaring class, not the target's class, so an inherited
                // field is looked up as "BaseClass.field". A null result leaves the field as it
                // was.
                object made = Values.TryGetValue(t.Name + "." + f.Name, out var v) ? v() : Make(f.FieldType, f.Name, target as Component, depth);
                if (made != null) f.SetValue(target, made);
            }
    }

    static object Make(Type type, string name, Component owner, int depth)
    {
        // Strings, sprites and textures are made even past the depth cap and for targets that are
        // not components.
        if (type == typeof(string)) return "";
        if (type == typeof(Sprite)) return blank;
        if (type == typeof(Texture2D) || type == typeof(Texture)) return blank.texture;
        // Fill at depth 0 makes components that are filled at depth 1, and so on. At depth 3 this
        // line returns null, so nesting stops after three levels of made components.
        if (owner == null || depth > 2) return null;
        if (type == typeof(GameObject))
        {
            // The prefab lookup goes by field name alone, whichever class declares the field. Such
            // a field gets a free-standing registered object instead of a child.
            if (Prefabs.TryGetValue(name, out var prefabType)) return Prefab(name, prefabType);
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform);
            return go;
        }
        if (typeof(Transform).IsAssignableFrom(type))
        {
            // a transform reference is the RectTransform of a child object, as in a scene file
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform);
            return go.transform;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            if (shared.TryGetValue(type, out var found)) return found;
            // Abstract types other than BaseTweenable and Graphic stay null. Graphic becomes an
            // Image, and BaseTweenable becomes a canvas-group tween inside Child.
            if (type.IsAbstract && type != typeof(BaseTweenable) && type != typeof(Graphic)) return null;
            var c = Child(owner.gameObject, name, type == typeof(Graphic) ? typeof(Image) : type);
            // a "...Button"/"...Btn" (a back arrow or repeat button tween, a save button's canvas group) carries a Button
            if ((name.EndsWith("button", StringComparison.OrdinalIgnoreCase) || name.EndsWith("btn", StringComparison.OrdinalIgnoreCase))
                && c.GetComponent<Button>() == null) c.gameObject.AddComponent<Button>();
            // Each made component is filled one level deeper than its owner.
            Fill(c, depth + 1);
            return c;
        }
        // Arrays of components or GameObjects get four elements named after the field plus an
        // index, made at the owner's depth: an Image[] "stars" gets stars0 to stars3. For a shared
        // element type all four slots hold the one shared component.
        if (type.IsArray && (typeof(Component).IsAssignableFrom(type.GetElementType()) || type.GetElementType() == typeof(GameObject)) && name != "tweenable")
        {
            var array = Array.CreateInstance(type.GetElementType(), 4);
            for (int i = 0; i < array.Length; i++) array.SetValue(Make(type.GetElementType(), name + i, owner, depth), i);
            return array;
        }
        // A "tweenable" field on a TweenableGroup gets three canvas-group tweens, tween0 to
        // tween2. On any other owner the field falls through to an empty array.
        if (name == "tweenable" && owner is TweenableGroup)
            return Enumerable.Range(0, 3).Select(i => (BaseTweenable)Make(typeof(BaseTweenable), "tween" + i, owner, depth)).ToArray();
        // Any other array comes back empty, and a List comes back as a new empty list. Since Fill
        // treats an empty collection as unset, both are made again if the owner is filled once
        // more.
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        // A serializable class from the game's assembly uses its parameterless constructor when it
        // has one. Otherwise it is created without running any constructor or field initializer.
        // Its own fields are not filled.
        if (type.IsClass && type.IsDefined(typeof(SerializableAttribute)) && type.Assembly == typeof(Game).Assembly)
        {
            object o = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
            return o;
        }
        // Every other type yields null, and Fill leaves such a field unchanged.
        return null;
    }

    static GameObject QuestionRow(QuestionItemController.QuestionItemType type)
    {
        // The created and answered rows both register under "Prefabs/prefabQuestion" and differ
        // only in the type set after they are filled.
        var go = Prefab("prefabQuestion", typeof(QuestionItemController));
        go.GetComponent<QuestionItemController>().type = type;
        return go;
    }

    static GameObject Prefab(string name, Type type)
    {
        var go = new GameObject(name);
        // A prefab is registered under "Prefabs/" plus the field name and filled at depth 1. It
        // has no parent, so it stays outside the UI tree and out of searches under Root.
        Resources.Register("Prefabs/" + name, go);
        Fill(go.AddComponent(type), 1);
        return go;
    }
}
