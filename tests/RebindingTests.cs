/*
 * Builds the controls page of the settings screen in the test engine, drives it with simulated key
 * and pad presses, and checks the bindings, row texts, prompt styles and saved settings that
 * result. ControlsScreen.Start builds the persistent scene and the settings screen, and Lay wires
 * the RebindController, one rebind row per binding asset and the device prompt styles onto that
 * screen. Open must run before Rebind or PadRebind, so that the page is showing and its input
 * delay has passed. The tests read results from the player's action set, the menu inputs, the row
 * value texts and the TextMeshPro style sheet, all held by the persistent scene, which each Start
 * builds again.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using InControl;
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The controls page of the settings screen as the scene holds it: the RebindController on the page, one
// rebind row per binding asset, the prompt assets and the remap texts.
public static class ControlsScreen
{
    /// <summary>
    /// Key/text pairs written into the controller's remap table. The swap text keeps a {0}
    /// placeholder, which the tests expect to be filled with the other row's label, as in "Used by
    /// Interact. Swap?".
    /// </summary>
    static readonly (string key, string text)[] Texts =
    {
        ("bind.desc", "Press a key"), ("warningbind1", "Use a pad"), ("warningbind2", "Use the keyboard"), ("warningbind3", "Used by {0}. Swap?"),
        ("warningbind4", "Reset bindings?"), ("forbidden", "Not allowed"), ("rebindcancel", "Reserved"), ("lockedAction", "Locked"),
        ("bind.interact", "Interact"), ("bind.crouch", "Crouch"), ("bind.menu", "Menu"), ("bind.submit", "Confirm"), ("bind.cancel", "Cancel"),
    };

    /// <summary>
    /// Writes an instance field by name, public or not. For a name that does not exist, GetField
    /// returns null and the call throws.
    /// </summary>
    static void Set(object o, string field, object value)
        => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
    /// <summary>
    /// Reads an instance field by name, public or not, in the same way as Set.
    /// </summary>
    static object Get(object o, string field)
        => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    /// <summary>
    /// Creates a child object with a RectTransform under parent and adds T to it. Passing false
    /// keeps the child's local layout rather than its world position.
    /// </summary>
    static T Leaf<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// locKeyName "bind." + name matches a key in Texts, so the row label resolves. NameInStyle
    /// joins context and name, for example "game/interact", which is the style name that Prompt
    /// looks up.
    /// </summary>
    static void Bind(GameBindData d, string name, RebindableActions action, InputContext context, string pad, string key)
    {
        d.locKeyName = "bind." + name;
        d.NameInStyle = context + "/" + name;
        d.action = action;
        d.context = context;
        d.canRemapController = d.canRemapKbd = true;
        Set(d, "defaultControllerSpriteName", pad);
        Set(d, "defaultKbdName", key);
        // The defaults are written before these resets, and the reset test relies on them to bring
        // interact back to Space.
        d.ResetPromptsController();
        d.ResetBindsKeyboard();
    }

    /// <summary>
    /// Hangs a hidden page under the view and moves the controller onto it. It then binds five
    /// assets, makes one row per asset, registers the rows with both the controller and the page,
    /// and adds the page as the view's last subview.
    /// </summary>
    public static (UI_SettingsSubview page, SettingMenuOption_Rebind[] rows) Lay(UI_SettingViewManager view)
    {
        var prompts = PersistentScene.Get<GamePromptsController>();
        var rc = view.rebindController;
        var page = Leaf<UI_SettingsSubview>(view, "Controls");
        page.manager = view;
        page.canvasGroup = page.gameObject.AddComponent<CanvasGroup>();
        page.rect = (RectTransform)page.transform;
        page.tableSettings = view.tableSettings;
        page.ViewTitle = "settings";
        // The page starts inactive and only shows once Open navigates to it.
        page.gameObject.SetActive(false);
        rc.transform.SetParent(page.transform, false);
        rc.gameObject.SetActive(true);
        var table = (TextTable)Get(rc, "remapTable");
        // Every text is stored for language index 0.
        foreach (var (key, text) in Texts) table.SetFieldTextForLanguage(key, 0, text);

        Bind(prompts.interact, "interact", RebindableActions.interact, InputContext.game, "Button-South", "Space");
        Bind(prompts.crouch, "crouch", RebindableActions.crouch, InputContext.game, "Button-East", "Shift");
        Bind(prompts.menu, "menu", RebindableActions.menu, InputContext.game, "Start", "Escape");
        Bind(prompts.submit, "submit", RebindableActions.submit, InputContext.menu, "Button-South", "Space");
        Bind(prompts.cancel, "cancel", RebindableActions.cancel, InputContext.menu, "Button-East", "X");
        // This order fixes the row order: rows[0] interact, rows[1] crouch, rows[2] menu, rows[3]
        // submit and rows[4] cancel, which the tests index directly.
        prompts.gameBindings = new[] { prompts.interact, prompts.crouch, prompts.menu, prompts.submit, prompts.cancel };
        // Only filledStyle is set on each device; those names appear in the expected sprite tags,
        // such as <sprite="KeyBoard-Filled" name="G">.
        Set(prompts, "kbd", new DeviceStyleReferences { filledStyle = "KeyBoard-Filled" });
        Set(prompts, "xbox", new DeviceStyleReferences { filledStyle = "Xbox-Filled" });
        Set(prompts, "playstation", new DeviceStyleReferences { filledStyle = "PS-Filled" });

        var rows = prompts.gameBindings.Select(d =>
        {
            var row = Leaf<SettingMenuOption_Rebind>(page, d.locKeyName);
            row.Type = SettingMenuOption.btnType.keymap;
            row.btn = Leaf<Button>(row, "btn");
            row.label = Leaf<TextMeshProUGUI>(row, "label");
            row.value = Leaf<TextMeshProUGUI>(row, "value");
            row.background = Leaf<Image>(row, "background");
            row.border = Leaf<Image>(row, "border");
            row.WaitForBindingGlow = Leaf<Image>(row, "glow").gameObject;
            // Sets the conflict marker through its field, named as it stands.
            Set(row, "conflictGow", Leaf<Image>(row, "conflict").gameObject);
            // All rows share the one controller.
            Set(row, "rebindController", rc);
            row._manager = page;
            row.bindData = d;
            return row;
        }).ToArray();
        page.options = rows;
        // The controller gets its own List of the rows, while page.options holds the array.
        Set(rc, "rebinds", rows.ToList());
        Set(rc, "controlsSubview", page);
        // Append yields a new sequence, so the result is assigned back to put the page last among
        // the subviews.
        view.subViews = view.subViews.Append(page).ToArray();
        return (page, rows);
    }

    // Persistent scene, settings and controls pages laid out.
    public static (UI_SettingViewManager view, UI_SettingsSubview page, SettingMenuOption_Rebind[] rows) Start()
    {
        // Locals that the build lambda assigns, because Lay must run inside Engine.Build.
        UI_SettingsSubview page = null;
        SettingMenuOption_Rebind[] rows = null;
        Engine.Build(() =>
        {
            SettingsScreen.Build();
            (page, rows) = Lay(PersistentScene.Get<UI_SettingViewManager>());
        });
        // The view is handed back only after two engine steps have run on the built scene.
        Engine.Step(); Engine.Step();
        return (PersistentScene.Get<UI_SettingViewManager>(), page, rows);
    }

    // The player opens settings, then the controls page (its row's callback), and waits out its input delay.
    public static void Open(UI_SettingViewManager view, UI_SettingsSubview page)
    {
        SettingsScreen.Open(view);
        view.GoToSubview(page);
        Engine.RunFor(0.3f);
    }

    public static void Tap(KeyCode key)
    {
        // Each edge of the key press is held for two engine steps before the next edge.
        Engine.SetKey(key, true); Engine.Step(); Engine.Step();
        Engine.SetKey(key, false); Engine.Step(); Engine.Step();
    }

    public static void PadTap(string control)
    {
        // A value of 1 presses the named pad control and 0 releases it, each held for two steps.
        Engine.SetPadControl(control, 1); Engine.Step(); Engine.Step();
        Engine.SetPadControl(control, 0); Engine.Step(); Engine.Step();
    }

    // Points at a row, confirms it with the pad's South button, then presses the new pad button.
    public static void PadRebind(SettingMenuOption_Rebind row, string control)
    {
        Engine.PointerEnter(row.gameObject);
        PadTap("Action1");
        PadTap(control);
        // Waits 0.3 s after the pad press. Rebind does not wait, so the tests that rebind twice
        // call Engine.RunFor(0.3f) themselves in between.
        Engine.RunFor(0.3f);
    }

    // Points at a row, confirms it with Space, then presses the new key.
    public static void Rebind(SettingMenuOption_Rebind row, KeyCode newKey)
    {
        Engine.PointerEnter(row.gameObject);
        Tap(KeyCode.Space);
        Tap(newKey);
    }

    /// <summary>
    /// Returns null when the style sheet has no style of that name. After interact is rebound to G,
    /// "game/interact" yields &lt;sprite="KeyBoard-Filled" name="G"&gt;.
    /// </summary>
    public static string Prompt(string nameInStyle) => TMP_Settings.GetStyleSheet().GetStyle(nameInStyle)?.styleOpeningDefinition;
}

public class RebindingTests : EngineTest
{
    /// <summary>
    /// The player's gameplay action set, read from the persistent scene's global data.
    /// </summary>
    static CharacterActionsSet Player => PersistentScene.Global.PLAYER.PlayerInputs;
    /// <summary>
    /// Binding sources that the tests compare with the actions' bindings. LeftCommand is what a pad
    /// Back press is stored as.
    /// </summary>
    static readonly BindingSource G = new KeyBindingSource(Key.G), Space = new KeyBindingSource(Key.Space), LeftCommand = new DeviceBindingSource(InputControlType.LeftCommand);

    [Fact]
    public void J6_Rebinding_NewKeyBecomesTheBindingAndPromptAndComesBackAtStart()
    {
        var (view, page, rows) = ControlsScreen.Start();
        ControlsScreen.Open(view, page);
        ControlsScreen.Rebind(rows[0], KeyCode.G);

        Assert.True(Player.Interact.HasBinding(G));
        Assert.False(Player.Interact.HasBinding(Space));
        // Rebinding the keyboard leaves interact's pad binding Action1 in place.
        Assert.True(Player.Interact.HasBinding(new DeviceBindingSource(InputControlType.Action1)));
        Assert.False(view.rebindController.isWaitingForRebind);
        Assert.Equal("<sprite=\"KeyBoard-Filled\" name=\"G\">", rows[0].value.text);
        Assert.Equal("<sprite=\"KeyBoard-Filled\" name=\"G\">", ControlsScreen.Prompt("game/interact"));

        // Going back from the page stores the binds: GameBinds and settings.dat both contain
        // "K:G".
        view.GoBack(page);
        var saver = PersistentScene.Get<GameSettingsSaver>();
        Assert.Contains("K:G", saver.GameBinds);
        Assert.Contains("K:G", File.ReadAllText(Path.Combine(DataPath, "saves", "settings.dat")));

        // A fresh session rebuilds the screen, RestoreSettings reads the file, and after 0.2 s the
        // G binding and its prompt are back.
        NewSession();
        (view, page, rows) = ControlsScreen.Start();
        PersistentScene.Global.RestoreSettings();
        Engine.RunFor(0.2f);
        Assert.True(Player.Interact.HasBinding(G));
        Assert.False(Player.Interact.HasBinding(Space));
        Assert.Equal("G", PersistentScene.Global.PROMPTS.interact.kbdKeyName);
        Assert.Equal("<sprite=\"KeyBoard-Filled\" name=\"G\">", ControlsScreen.Prompt("game/interact"));
    }

    [Fact]
    public void Rebind_InputUsedElsewhereAsksToSwap_RefuseKeepsBoth_AcceptSwaps()
    {
        var (view, page, rows) = ControlsScreen.Start();
        var shift = new KeyBindingSource(Key.Shift);
        ControlsScreen.Open(view, page);
        // Rebinds crouch to Space, which interact already holds, so a swap is asked instead of a
        // rebind.
        ControlsScreen.Rebind(rows[1], KeyCode.Space);
        Assert.True(view.rebindController.isWaitingForSwapConfirmation);
        // Reads the popup body through its private txt_body field.
        Assert.Equal("Used by Interact. Swap?", ((TextMeshProUGUI)typeof(UI_Popup).GetField("txt_body", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view.popup)).text);
        // Refusing leaves both bindings as they were and ends the wait for confirmation.
        SettingsScreen.Answer(false);
        Assert.True(Player.Crouch.HasBinding(shift) && Player.Interact.HasBinding(Space));
        Assert.False(view.rebindController.isWaitingForSwapConfirmation);

        // The same rebind is accepted this time, so crouch takes Space and interact takes crouch's
        // old Shift.
        ControlsScreen.Rebind(rows[1], KeyCode.Space);
        SettingsScreen.Answer(true);
        Assert.True(Player.Crouch.HasBinding(Space) && !Player.Crouch.HasBinding(shift));
        Assert.True(Player.Interact.HasBinding(shift) && !Player.Interact.HasBinding(Space));
        Assert.Equal("<sprite=\"KeyBoard-Filled\" name=\"Space\">", rows[1].value.text);
        Assert.Equal("<sprite=\"KeyBoard-Filled\" name=\"Shift\">", rows[0].value.text);
        Assert.Equal("<sprite=\"KeyBoard-Filled\" name=\"Shift\">", ControlsScreen.Prompt("game/interact"));
        // The accept handler is cleared after answering, so it cannot fire on a later popup.
        Assert.Null(view.popup.OnAccept);
    }

    [Fact]
    public void Rebind_PadSelectButtonIsStoredAsLeftCommand_SoAnotherRowAsksToSwap()
    {
        var (view, page, rows) = ControlsScreen.Start();
        // A pad press first makes the pad the device in use, as the last test shows with the same
        // Action4 press.
        ControlsScreen.PadTap("Action4");
        ControlsScreen.Open(view, page);
        var menu = view.MenuInputs;
        // Back is bound to cancel (rows[4]) and is stored as LeftCommand rather than Back.
        ControlsScreen.PadRebind(rows[4], "Back");
        Assert.True(menu.Cancel.HasBinding(LeftCommand));
        Assert.False(menu.Cancel.HasBinding(new DeviceBindingSource(InputControlType.Back)));

        // Back on submit (rows[3]) now clashes with cancel's LeftCommand, so a swap is asked;
        // after the swap, cancel takes submit's Action1.
        ControlsScreen.PadRebind(rows[3], "Back");
        Assert.True(view.rebindController.isWaitingForSwapConfirmation);
        Assert.Equal("Used by Cancel. Swap?", ((TextMeshProUGUI)typeof(UI_Popup).GetField("txt_body", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view.popup)).text);
        SettingsScreen.Answer(true);
        Assert.True(menu.Submit.HasBinding(LeftCommand) && menu.Cancel.HasBinding(new DeviceBindingSource(InputControlType.Action1)));
        Assert.Equal("<sprite=\"Xbox-Filled\" name=\"Select\">", rows[3].value.text);
    }

    [Fact]
    public void Rebind_PauseInputAndInputsOfActionsWithoutARowAreRefused()
    {
        var (view, page, rows) = ControlsScreen.Start();
        var escape = new KeyBindingSource(Key.Escape);
        var alert = PersistentScene.Global.TUTORIALS;
        ControlsScreen.Open(view, page);
        // Escape is the pause input, so interact's rebind is refused with the "Reserved" alert and
        // no wait is left open.
        ControlsScreen.Rebind(rows[0], KeyCode.Escape);
        Assert.Equal("Reserved", alert.txt.text);
        Assert.True(Player.Interact.HasBinding(Space) && !Player.Interact.HasBinding(escape));
        Assert.False(view.rebindController.isWaitingForRebind);
        // Lets the alert and the input delay pass before the next rebind.
        Engine.RunFor(0.3f);

        // The pause key moves to P; Escape still closes menus ("Close", which has no row), so Confirm cannot take it.
        ControlsScreen.Rebind(rows[2], KeyCode.P);
        // Moving the pause action to P releases Escape from OpenMenu.
        Assert.False(Player.OpenMenu.HasBinding(escape));
        Engine.RunFor(0.3f);
        // Confirm is refused Escape even so, this time with "Not allowed".
        ControlsScreen.Rebind(rows[3], KeyCode.Escape);
        Assert.Equal("Not allowed", alert.txt.text);
        Assert.True(view.MenuInputs.Submit.HasBinding(Space) && !view.MenuInputs.Submit.HasBinding(escape));
        Assert.False(view.rebindController.isWaitingForRebind);
    }

    [Fact]
    public void RebindReset_RefusedLeavesNoHandlerBehind_AcceptedRestoresDefaults()
    {
        var (view, page, rows) = ControlsScreen.Start();
        ControlsScreen.Open(view, page);
        // A reset is asked for and refused; the game-settings reset accepted afterwards must leave
        // interact on G, so the refused reset's handler did not stay attached.
        view.rebindController.ResetBindingsRequest();
        SettingsScreen.Answer(false);
        ControlsScreen.Rebind(rows[0], KeyCode.G);
        view.ResetDefaultGAME();
        SettingsScreen.Answer(true);
        Assert.True(Player.Interact.HasBinding(G));
        Assert.Null(view.popup.OnAccept);

        // An accepted reset brings back Space, the kbdKeyName and the prompt, and clears both
        // popup handlers.
        view.rebindController.ResetBindingsRequest();
        SettingsScreen.Answer(true);
        Assert.True(Player.Interact.HasBinding(Space) && !Player.Interact.HasBinding(G));
        Assert.Equal("Space", PersistentScene.Global.PROMPTS.interact.kbdKeyName);
        Assert.Equal("<sprite=\"KeyBoard-Filled\" name=\"Space\">", ControlsScreen.Prompt("game/interact"));
        Assert.Null(view.popup.OnAccept);
        Assert.Null(view.popup.OnRefuse);
    }

    [Fact]
    public void Prompts_ShowTheDeviceInUseAndTheChosenPadStyle()
    {
        var (view, page, rows) = ControlsScreen.Start();
        var swap = PersistentScene.Global.PROMPTS.swap;
        // A key press makes the keyboard the device in use, so the keyboard icon and sprite show.
        ControlsScreen.Tap(KeyCode.G);
        Assert.True(swap.keyboardIcon.activeSelf && !swap.xboxIcon.activeSelf);
        Assert.Equal("<sprite=\"KeyBoard-Filled\" name=\"Space\">", ControlsScreen.Prompt("game/interact"));

        // Only one step runs after the release before the pad icon and the Xbox-style prompt are
        // checked.
        Engine.SetPadControl("Action4", 1); Engine.Step(); Engine.Step();
        Engine.SetPadControl("Action4", 0); Engine.Step();
        Assert.True(swap.xboxIcon.activeSelf && !swap.keyboardIcon.activeSelf);
        Assert.True(PersistentScene.Global.ControllerInputs);
        Assert.Equal("<sprite=\"Xbox-Filled\" name=\"Button-South\">", ControlsScreen.Prompt("game/interact"));

        SettingsScreen.Open(view);
        // Two pad presses on the control-style option land on PlayStation, switching ActiveDevice
        // and the prompt sprite sheet to PS-Filled.
        SettingsScreen.Press(view.opt_controlStyle, true, pad: true);
        SettingsScreen.Press(view.opt_controlStyle, true, pad: true);
        Assert.Equal("PlayStation", view.opt_controlStyle.value.text);
        Assert.Equal(ControlsType.ps, PersistentScene.Global.ActiveDevice);
        Assert.Equal("<sprite=\"PS-Filled\" name=\"Button-South\">", ControlsScreen.Prompt("game/interact"));
    }
}
