/*
 * Tests the in-game map on a town built by MapTown. The tests cover opening and closing with M,
 * panning with keys and mouse drag, zooming, selecting pins by panning or clicking, teleporting to
 * another town from a teleport pin, and pin states following quests and the story flag. MapTown
 * fills the map's private fields by name through Get and Set with one zone, three pins and two
 * legend entries. The fields map, teleport and cafe carry those objects into each test, so every
 * test calls MapTown first.
 */
using System.Linq;
using Map;
using Map.Legend;
using Map.Pins;
using Map.Utilities;
using Map.Zones;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MapTests : ScreenTest
{
    MapController map;
    PinData teleport, cafe;

    // The map's assets as the scene holds them: a south zone, a teleport pin to the north town east of the centre,
    // the cafe villager pin west of it, two legend entries; three south lightbulbs, one found.
    void MapTown()
    {
        // The pins, zone and legend entries are built inside the builder passed to Town; the zone
        // details text and lightbulb data are set afterwards on the built objects.
        Town(() =>
        {
            map = PersistentScene.Get<MapController>();
            var db = Get<MapDatabase>(map, "_mapDatabase");
            // The bounds are 2000 by 2000 around the origin, so a drag stops the map rect at x
            // 1000, half that width.
            Set(Get<MapSettings>(map, "_mapSettings"), "_bounds", new Bounds(Vector3.zero, new Vector3(2000, 2000, 0)));
            var texts = ScriptableObject.CreateInstance<TextTable>();
            Texts(texts, "pin.north", "pin.cafe", "pin.lumion");
            // The teleport pin is 300 east of the centre and the cafe pin 300 west, so panning to
            // map rect x -300 centres the teleport pin.
            teleport = Pin(ScriptableObject.CreateInstance<PinData>(), PinInteractionType.Teleport, new Vector3(300, 0, 0), "pin.north", texts);
            teleport.SetInteractable(true);
            teleport.Teleport_Zone = TownZone.North;
            teleport.Teleport_SpawnPoint = "northSpawn";
            cafe = Pin(map.villager_cafe, PinInteractionType.None, new Vector3(-300, 0, 0), "pin.cafe", texts);
            // The Lumion pin sits 300 up on y and stays hidden until the story flag allows it.
            db.AddPin(Pin(map.lumion, PinInteractionType.None, new Vector3(0, 300, 0), "pin.lumion", texts));
            db.AddPin(teleport);
            db.AddPin(cafe);
            var zone = ScriptableObject.CreateInstance<ZoneData>();
            zone.zone = TownZone.South;
            Set(zone, "_keyTitle", "zone.south");
            zone.SetScale(new Vector3(1000, 1000, 100));
            db.AddZone(zone);
            foreach (var key in new[] { "legend.teleport", "legend.villager" })
            {
                var item = ScriptableObject.CreateInstance<LegendItemData>();
                Set(item, "_keyTitle", key);
                db.LegendItems.Add(item);
                Texts(Get<TextTable>(Get<LegendController>(map, "_legendController"), "table"), key);
            }
        }, "002.Cafe Owner");
        Texts(Get<TextTable>(Get<ZoneDetails>(map, "_zoneDetails"), "table"), "zone.south");
        G.upg_mapSouth.purchased = true;
        // Three south lightbulbs with one found make the zone subtitle read 01/03.
        G.LIGHTBULBS.LightbulbsSouth = new[] { true, false, false };
        G.LIGHTBULBS.LightbulbsSouth_track = new bool[3];
        G.LIGHTBULBS.LightbulbsSouth_pins = Enumerable.Range(0, 3).Select(_ => ScriptableObject.CreateInstance<PinData>()).ToArray();
        G.LIGHTBULBS.south_found = 1;
    }

    /// <summary>
    /// Gives a pin a fresh pin type with the interaction, the shared text table, its title key and
    /// location, then returns the same pin so calls can nest inside AddPin.
    /// </summary>
    static PinData Pin(PinData pin, PinInteractionType interaction, Vector3 location, string title, TextTable texts)
    {
        var type = ScriptableObject.CreateInstance<PinTypeData>();
        Set(type, "_interactionType", interaction);
        Set(pin, "_pinType", type);
        Set(pin, "_textTable", texts);
        Set(pin, "_keyTitle", title);
        pin.SetLocation(location);
        return pin;
    }

    RectTransform MapRect => Get<RectTransform>(Get<Pan>(map, "_pan"), "_mapRect");

    [Fact]
    public void J49_Map_OpensPansSnapsToAPinAndTeleportsToTheTown()
    {
        MapTown();
        // Built only when the teleport loads GYM_NORTH: a north neighborhood manager, the
        // northSpawn point at (40, 0, 12) and a floor whose top is at y 0 under it.
        Engine.SetSceneBuilder("GYM_NORTH", () =>
        {
            Scenery<NeighborhoodManager>(n => { n.doFade = false; n.zone = TownZone.North; });
            new GameObject("northSpawn").transform.position = new Vector3(40, 0, 12);
            var floor = new GameObject("floor").AddComponent<BoxCollider>();
            floor.size = new Vector3(100, 1, 100);
            floor.transform.position = new Vector3(40, -0.5f, 12);
        });
        var details = Get<SelectionDetails>(map, "_selectionDetails");
        var zoneDetails = Get<ZoneDetails>(map, "_zoneDetails");

        Press(KeyCode.M);
        Engine.RunFor(0.3f);
        Assert.True(map.IsShown && map.gameObject.activeSelf);
        Assert.Equal(PlayerGlobalData.GameState.map, G.GAMESTATE);
        // Open, the map switches the game state to map and stops time with timeScale 0.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(("zone.south", "<sprite=4> 01/03"), (Get<TMPro.TextMeshProUGUI>(zoneDetails, "_zoneTitleText").text, Get<TMPro.TextMeshProUGUI>(zoneDetails, "_zoneSubtitleText").text));
        Assert.Equal(new[] { "legend.teleport", "legend.villager" }, Get<LegendController>(map, "_legendController").GetComponentsInChildren<LegendItem>().Where(l => l.transform.parent.GetComponent<LegendController>() != null && l.name != "LegendItem").Select(l => l.Text.text));
        Assert.False(details.gameObject.activeSelf);

        // Holding D with a count of 25 pans right until the teleport pin is centred and selected;
        // its details then show the title key and the interactable group.
        Press(KeyCode.D, 25);
        Engine.RunFor(1f);
        Assert.Equal(new Vector2(-300, 0), MapRect.anchoredPosition);
        Assert.True(details.gameObject.activeSelf);
        Assert.Equal("pin.north", Get<TMPro.TextMeshProUGUI>(details, "_nameField").text);
        Assert.True(Get<RectTransform>(details, "_interactableGroup").gameObject.activeSelf);

        // Submitting the teleport pin closes the map, returns the game state to Game and starts
        // the teleport sequence. Six seconds later, GYM_NORTH is active and the player stands on
        // northSpawn.
        Press(KeyCode.Space);
        Engine.RunFor(0.3f);
        Assert.False(map.IsShown);
        Assert.Equal(PlayerGlobalData.GameState.Game, G.GAMESTATE);
        Assert.True(G.PLAYER.isInTeleportSequence);
        Engine.RunFor(6f);
        Assert.Equal("GYM_NORTH", SceneManager.GetActiveScene().name);
        Assert.Equal(TownZone.North, G.CurrentZone);
        Assert.Equal(new Vector3(40, 0, 12), G.PLAYER.transform.position);
    }

    // The map opens on a press: not on a key still held from closing it, nor while a scene loads.
    [Fact]
    public void Map_OpensOnAPressNotOnAHeldKeyNorWhileLoading()
    {
        MapTown();
        Press(KeyCode.M);
        Engine.RunFor(0.3f);
        Assert.True(map.IsShown);
        // A second M, held with a count of 20, closes the map, and the held key must not reopen
        // it; timeScale is back at 1.
        Press(KeyCode.M, 20);
        Engine.RunFor(0.3f);
        Assert.Equal((false, 1f), (map.IsShown, Time.timeScale));

        // M is pressed between LoadingScreenStart and loadEnterSceneEND, so the press falls inside
        // a load and must leave the map shut.
        G.LoadingScreenStart();
        Press(KeyCode.M);
        G.loadEnterSceneEND();
        Engine.RunFor(0.3f);
        Assert.Equal((PlayerGlobalData.GameState.Game, 1f, false), (G.GAMESTATE, Time.timeScale, map.IsShown));
    }

    // A pin clicked with the mouse (the pin prefab's click event) becomes the selection that Submit acts on.
    [Fact]
    public void Map_AClickedPinIsTheOneSubmitActsOn()
    {
        MapTown();
        Press(KeyCode.M);
        Engine.RunFor(0.3f);
        Press(KeyCode.D, 25);
        Engine.RunFor(1f);
        // Clicking the cafe pin replaces the teleport selection made by panning. Submit on the
        // cafe, which has no interaction, keeps the map open and starts no teleport.
        map.GetComponentsInChildren<Pin>(true).First(p => p.PinData == cafe).OnMouseClicked();
        Engine.RunFor(1f);
        Press(KeyCode.Space);
        Engine.RunFor(0.3f);
        Assert.True(map.IsShown);
        Assert.False(G.PLAYER.isInTeleportSequence);
    }

    [Fact]
    public void Map_ZoomsByWheelAndStickAndPansByMouseDragWithinItsBounds()
    {
        MapTown();
        var zoom = Get<Zoom>(map, "_zoom");
        var pin = Get<PinController>(map, "_pinController").GetPin(teleport);
        Press(KeyCode.M);
        Engine.RunFor(0.3f);
        // The map opens at zoom 4. One wheel step held for 2 seconds raises it to 7.5, and pins
        // scale by 1/7.5 to match. The right stick held down for a second then lowers it to 2.5.
        Assert.Equal(4f, zoom.Current);

        Engine.SetMouseScroll(new Vector2(0, 1));
        Engine.RunFor(2f);
        Engine.SetMouseScroll(Vector2.zero);
        Assert.Equal(7.5f, zoom.Current);
        Assert.Equal(Vector3.one / 7.5f, pin.transform.localScale);
        Engine.SetPadControl("RightStickDown", 1);
        Engine.RunFor(1f);
        Engine.SetPadControl("RightStickDown", 0);
        Assert.Equal(2.5f, zoom.Current, 3);

        // Dragging 200 pixels right pans the map rect right; after a further second it ends at x
        // 1000, the edge of the bounds.
        Engine.SetMousePosition(new Vector3(500, 500, 0));
        Engine.SetMouseButton(0, true);
        Engine.Step();
        Engine.SetMousePosition(new Vector3(700, 500, 0));
        Engine.RunFor(0.5f);
        Assert.InRange(MapRect.anchoredPosition.x, 300f, 999f);
        Engine.RunFor(1f);
        Engine.SetMouseButton(0, false);
        Engine.Step();
        Assert.Equal(new Vector2(1000, 0), MapRect.anchoredPosition);

        Keyboard();
        Press(KeyCode.M);
        Engine.RunFor(0.3f);
        Assert.False(map.IsShown || map.gameObject.activeSelf);
        Assert.Equal((PlayerGlobalData.GameState.Game, 1f), (G.GAMESTATE, Time.timeScale));
    }

    [Fact]
    public void Map_PinStatesFollowTheQuestsAndTheStoryFlagEachTimeItOpens()
    {
        MapTown();
        // The cafe pin needs story flag 2, so at the starting flag both it and the Lumion pin are
        // hidden.
        cafe.minStoryFlag = 2;
        var pins = Get<PinController>(map, "_pinController");
        Press(KeyCode.M);
        Engine.RunFor(0.3f);
        Assert.False(pins.GetPin(cafe).gameObject.activeSelf);
        Assert.False(pins.GetPin(map.lumion).gameObject.activeSelf);
        Press(KeyCode.M);
        Engine.RunFor(0.3f);

        // The map works out pin states each time it opens, so the flag change shows only after
        // closing and reopening.
        DialogueLua.SetVariable("StoryFlag", 2);
        Press(KeyCode.M);
        Engine.RunFor(0.3f);
        Assert.Equal((PinData.State.On, true), (cafe.CurrentState, cafe.DisplayNotification));
        Assert.True(pins.GetPin(cafe).gameObject.activeSelf);
        Press(KeyCode.M);
        Engine.RunFor(0.3f);

        // At flag 3, with the cafe quest active and entry 2 succeeded, the cafe pin is on without
        // a notification and no longer interactable. The cafe box pin is complete, and the Lumion
        // pin shows.
        DialogueLua.SetVariable("StoryFlag", 3);
        Lua.Run("ActivateQuest('002.Cafe Owner'); SetQuestEntryState('002.Cafe Owner', 2, 'success')");
        Press(KeyCode.M);
        Engine.RunFor(0.3f);
        Assert.Equal((PinData.State.On, false), (cafe.CurrentState, cafe.DisplayNotification));
        Assert.Equal(PinData.State.Complete, map.kbox_cafe.CurrentState);
        Assert.True(pins.GetPin(map.lumion).gameObject.activeSelf);
        Assert.False(cafe.Interactable());
    }
}
