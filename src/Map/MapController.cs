/*
 * Drives an in-game map screen by wiring zone, pin, pan, zoom, legend and detail panels together
 * and turning menu input into zoom and pan steps every frame. Initialize builds the zones and pins
 * through the Construct calls, which Show and Update rely on. Show rebuilds pin states from quest
 * and story progress, refreshes zones and pins, and can centre on a requested pin. Each Update
 * zooms, pans, finds the zone under the cursor and picks the nearest pin. The zone and pin
 * controllers report changes through events, which this class passes on to the detail panels, the
 * cursor and its own public events.
 */
using Cinemachine.Utility;
using InControl;
using Map.Legend;
using Map.Pins;
using Map.Utilities;
using Map.Zones;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Map
{
	public class MapController : MonoBehaviour
	{
		[SerializeField] private MapDatabase _mapDatabase;
		[SerializeField] private MapSettings _mapSettings;
		
		[SerializeField] private ZoneController _zoneController;
		[SerializeField] public PinController _pinController;

		[SerializeField] private Zoom _zoom;
		[SerializeField] private Pan _pan;
		[SerializeField] private LegendController _legendController;

		[SerializeField] private ZoneDetails _zoneDetails;
		[SerializeField] private SelectionDetails _selectionDetails;
		[SerializeField] private MapCursor _cursor;

		[SerializeField] private RectTransform _mapExtras;

		public CanvasGroup CanvasGrp;

		private UI_Manager _manager;
		/// <summary>
		/// Stays null until Show assigns it, and Update returns early until then.
		/// </summary>
		private MenuActionsSet _inputs;

		/// <summary>
		/// Gates pan input. Initialize and Show set it to false, and Update sets it to true once a
		/// frame sees zero pan input, so a stick or key held while the map opens does not move the
		/// map until it is released.
		/// </summary>
		private bool canPan;

		/// <summary>
		/// Screen position where the left button went down; every held frame, the offset from this
		/// point becomes the pan input.
		/// </summary>
		private Vector3 mouseDragOrigin;
		private bool isPanningMouse;

		/// <summary>
		/// RestorePinStates sets these from quest progress; each villager pin pairs with the box
		/// pin of the same suffix, except villager_west, which has no box pin.
		/// </summary>
		[BoxGroup("villager pins")] public PinData villager_cafe;
		[BoxGroup("villager pins")] public PinData villager_wifi;
		[BoxGroup("villager pins")] public PinData villager_artist;
		[BoxGroup("villager pins")] public PinData villager_lamp;
		[BoxGroup("villager pins")] public PinData villager_quiche;
		[BoxGroup("villager pins")] public PinData villager_pizz;
		[BoxGroup("villager pins")] public PinData villager_west;

		[BoxGroup("kibblin box pins")] public PinData kbox_cafe;
		[BoxGroup("kibblin box pins")] public PinData kbox_wifi;
		[BoxGroup("kibblin box pins")] public PinData kbox_artist;
		[BoxGroup("kibblin box pins")] public PinData kbox_lamp;
		[BoxGroup("kibblin box pins")] public PinData kbox_quiche;
		[BoxGroup("kibblin box pins")] public PinData kbox_pizz;

		/// <summary>
		/// RestorePinStates shows these from the story flag (lumion from 3, kishine from 4) or from
		/// the hat data.
		/// </summary>
		[BoxGroup("story pin")] public PinData lumion;
		[BoxGroup("story pin")] public PinData kishine;
		[BoxGroup("story pin")] public PinData hat;
		
		/// <summary>
		/// Scales the drag offset in screen pixels before it becomes pan input; a 40-pixel drag at
		/// 1 has length 40 and is normalized to 1, so the drag sets direction rather than speed
		/// unless this shrinks it below 1.
		/// </summary>
		public float MousePanMultiplier = 1f;

		/// <summary>
		/// PinInteraction fires after the pin's own TriggerInteraction has run.
		/// </summary>
		public event System.Action<Zone> CurrentZoneChanged;
		public event System.Action<PinData> PinSelectionChanged;
		public event System.Action<PinData> PinInteraction; 

		public bool IsShown { get; private set; }

		/// <summary>
		/// Constructs each sub-part; the pin controller receives this instance and hands it on to
		/// every pin it generates.
		/// </summary>
		public void Initialize()
		{
			_zoneController.Construct(_mapDatabase);
			_pinController.Construct(_mapDatabase, _mapSettings, this);
			_legendController.Construct(_mapDatabase);
			_pan.Construct(_mapSettings);
			_zoom.Construct(_mapSettings);
			_selectionDetails.Construct();
			_zoneDetails.Construct();
			_cursor.Construct();
			canPan = false;
		}

		/// <summary>
		/// Subscriptions follow the active state, which is why Show activates the object before the
		/// refreshes that raise these events.
		/// </summary>
		private void OnEnable()
		{
			_zoneController.CurrentZoneUpdated += OnCurrentZoneUpdated;
			_pinController.PinSelectionChanged += OnPinSelectionChanged;
			
		}

		private void OnDisable()
		{
			_zoneController.CurrentZoneUpdated -= OnCurrentZoneUpdated;
			_pinController.PinSelectionChanged -= OnPinSelectionChanged;
		}

		public void Show(PinData pinData)
		{
			// Runs first so the pin Refresh below works with the current states.
			RestorePinStates();
			_inputs = PlayerGlobalData.Instance.UIMANAGER.MenuInputs;
			// Activating here makes OnEnable subscribe before Refresh raises the zone and
			// selection events.
			gameObject.SetActive(true);
			_zoneController.Refresh();
			_pinController.Refresh();
			// Clears the snap target and any leftover drag from the last time the map was shown.
			_pan.SnapTarget = null;
			mouseDragOrigin = Vector3.zero;
			isPanningMouse = false;
			if (pinData != null)
			{
				// GetPin returns null for unknown data, and SetToTarget ignores null, so the map
				// stays where it was.
				_pan.SetToTarget(_pinController.GetPin(pinData));
			}
			// Forces a pin rescale and a nearest-pin search at the current zoom, because nothing
			// has panned or zoomed yet.
			_pinController.UpdatePins(true, true, _zoom.Current);
			_mapExtras.SetAsLastSibling();
			_mapExtras.anchoredPosition = Vector2.zero;
			IsShown = true;
			canPan = false;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			IsShown = false;
		}

		private void OnCurrentZoneUpdated(Zone currentZone)
		{
			_zoneDetails.UpdateCurrentZone(currentZone);
			CurrentZoneChanged?.Invoke(currentZone);
		}
		
		/// <summary>
		/// Setting SnapTarget makes Pan ease the map onto this pin whenever pan input drops to
		/// zero; null stops snapping and hides the details.
		/// </summary>
		private void OnPinSelectionChanged(Pin selectedPin)
		{
			_pan.SnapTarget = selectedPin;

			if (selectedPin == null)
			{
				_selectionDetails.Hide();
				_cursor.SetHasSelection(false);
				PinSelectionChanged?.Invoke(null);

			}
			else
			{
				_selectionDetails.Show(selectedPin.PinData);
				_cursor.SetHasSelection(true);
				PinSelectionChanged?.Invoke(selectedPin.PinData);
			}

		}

		/// <summary>
		/// Clicking the pin already held as snap target interacts with it if it is interactable,
		/// and clicking any other pin only selects it. This path leaves the pin controller's
		/// CurrentSnapTarget unchanged.
		/// </summary>
		public void OnPinClickedMouse(Pin pin)
		{
			Pin snapTarget = _pan.SnapTarget;
			if (snapTarget == pin)
			{
				if (snapTarget.PinData.Interactable())
				{
					snapTarget.PinData.TriggerInteraction();
					PinInteraction?.Invoke(snapTarget.PinData);
				}
			}
			else
			{
				OnPinSelectionChanged(pin);
			}
		}

		/// <summary>
		/// Zooms first so that Pan and UpdatePins use this frame's zoom, then updates zones and the
		/// nearest pin, and finally checks Submit.
		/// </summary>
		private void Update()
		{
			Vector2 panInput;
			if(_inputs==null)
			{
				print("no unputs");
				return;
			}		
			float zoomMutliplier = 1f;
			// Scales zoom up twenty times while the mouse drives it (keyboard-and-mouse device, last
			// input not a key), as scroll wheel steps are small; keys and gamepads keep the base rate.
			if (PlayerGlobalData.Instance.ActiveDevice == ControlsType.keyboard &&!PlayerGlobalData.Instance.UsingKeyboard) 
				zoomMutliplier = 20f;
			
			// A full input of 1 gives 5, or 100 when the mouse drives zoom, before Zoom scales it
			// by ZoomSpeed and frame time.
			float zoomInput = _inputs.MoveSecondaryY.Value * 5 *zoomMutliplier;
			if (_mapSettings.InvertZoom)
			{
				zoomInput = -zoomInput;
			}
			
			// Negated because the map rect moves opposite to the view, so pushing right slides the
			// map left.
			panInput.x = -_inputs.MoveX.Value;
			panInput.y = -_inputs.MoveY.Value;

			if (panInput.magnitude == 0f) {
				canPan = true;
			}

			// While the button is held, the drag replaces the stick input. It is measured from the
			// press point rather than the last frame, so holding still away from that point keeps
			// panning.
			if (UnityEngine.Input.GetMouseButtonDown(0))
			{
				mouseDragOrigin = UnityEngine.Input.mousePosition;
				isPanningMouse = true;
			}
			if(isPanningMouse && UnityEngine.Input.GetMouseButton(0))
			{
				Vector3 dif = (mouseDragOrigin - UnityEngine.Input.mousePosition);
				dif *= MousePanMultiplier;
				panInput.x = -dif.x;
				panInput.y = -dif.y;
			}
			if (isPanningMouse && !UnityEngine.Input.GetMouseButton(0))
			{
				isPanningMouse = false;
			}
			if (panInput.magnitude == 0f) {
				canPan = true;
			}

			if (_mapSettings.InvertPan)
			{
				panInput = -panInput;
			}

			if (panInput.sqrMagnitude > 1f)
			{
				// This is required despite normalized autorepeat movement which can exceed 1
				panInput.Normalize();
			}

			// Zeroed input also lets Pan snap toward the selected pin.
			if (!canPan) {
				panInput = Vector3.zero;
			}
			
			
			bool didZoom = _zoom.UpdateZoom(zoomInput);
			bool didPan = _pan.UpdatePan(panInput, _zoom.Current);
			_zoneController.UpdateZones();
			_pinController.UpdatePins(didPan, didZoom, _zoom.Current);
			// Check for Interactions.
			Pin snapTarget = _pinController.CurrentSnapTarget;
			// Submit is read with WasPressed, so holding it fires the interaction once per press.
			if(snapTarget != null	&& _inputs.Submit.WasPressed	&& snapTarget.PinData.Interactable())
			{
				snapTarget.PinData.TriggerInteraction();
				PinInteraction?.Invoke(snapTarget.PinData);
			}
		}
		/// <summary>
		/// Pins are shared data assets, so their states are rebuilt from quest and story progress
		/// each time the map opens. Entry 2 of each quest decides whether its box pin shows Complete.
		/// </summary>
		public void RestorePinStates()
		{
			int storyflag = PlayerGlobalData.Instance.GetStoryFlag();
			QuestState st = PixelCrushers.DialogueSystem.QuestLog.GetQuestState("002.Cafe Owner");
			QuestState kboxst = PixelCrushers.DialogueSystem.QuestLog.GetQuestEntryState("002.Cafe Owner", 2);
			SetPinStateFromQuestState(st, villager_cafe, kbox_cafe, storyflag, kboxst==QuestState.Success);
			st = PixelCrushers.DialogueSystem.QuestLog.GetQuestState("003.Study Girl");
			kboxst = PixelCrushers.DialogueSystem.QuestLog.GetQuestEntryState("003.Study Girl", 2);
			SetPinStateFromQuestState(st, villager_wifi, kbox_wifi, storyflag, kboxst==QuestState.Success);
			st = PixelCrushers.DialogueSystem.QuestLog.GetQuestState("004.Artist");
			kboxst = PixelCrushers.DialogueSystem.QuestLog.GetQuestEntryState("004.Artist", 2);
			SetPinStateFromQuestState(st, villager_artist, kbox_artist, storyflag, kboxst== QuestState.Success);
			st = PixelCrushers.DialogueSystem.QuestLog.GetQuestState("005.Lamp Store");
			kboxst = PixelCrushers.DialogueSystem.QuestLog.GetQuestEntryState("005.Lamp Store", 2);
			SetPinStateFromQuestState(st, villager_lamp, kbox_lamp, storyflag, kboxst== QuestState.Success);
			st = PixelCrushers.DialogueSystem.QuestLog.GetQuestState("006.Pizzeria");
			kboxst = PixelCrushers.DialogueSystem.QuestLog.GetQuestEntryState("006.Pizzeria", 2);
			SetPinStateFromQuestState(st, villager_pizz, kbox_pizz, storyflag, kboxst== QuestState.Success);
			st = PixelCrushers.DialogueSystem.QuestLog.GetQuestState("007.Broken Box");
			kboxst = PixelCrushers.DialogueSystem.QuestLog.GetQuestEntryState("007.Broken Box", 2);
			SetPinStateFromQuestState(st, villager_quiche, kbox_quiche, storyflag, kboxst== QuestState.Success);
			// This quest has no box pin, so null and false are passed and only the villager pin
			// changes.
			st = PixelCrushers.DialogueSystem.QuestLog.GetQuestState("008.Shooting Star");
			SetPinStateFromQuestState(st, villager_west, null, storyflag, false);
			// story flag
			if (storyflag < 3)
			{
			lumion.SetState(PinData.State.Off);
			}
			else lumion.SetState(PinData.State.On);
			if (storyflag < 4)
			{
				kishine.SetState(PinData.State.Off);
			}
			else
			{
				kishine.SetState(PinData.State.On);
				kishine.SetSelectable(true);
			}
			// The notification on the hat pin follows whether a new hat is available.
			if (PlayerGlobalData.Instance.HATS.ShowPin())
			{
				hat.SetState(PinData.State.On);
				hat.SetSelectable(true);
				hat.DisplayNotification = PlayerGlobalData.Instance.HATS.IsNewHatAvailable();
			}
			else
			{
				hat.SetState(PinData.State.Off);
			}
		}
		/// <summary>
		/// Both pins are first made non-interactable, and the case for each quest state then sets
		/// state, selectability and notification. A state with no case leaves those as earlier
		/// calls left them.
		/// </summary>
		public	void	SetPinStateFromQuestState(QuestState state, PinData _villagerPin, PinData _KibblinBoxPin, int storyflag, bool kboxfull)
		{
			_villagerPin.SetInteractable(false);
			if (_KibblinBoxPin != null)
			{
				_KibblinBoxPin.SetInteractable(false);
			}
			switch (state)
			{
				case QuestState.Unassigned:
					// An unassigned quest stays hidden until the story flag reaches the pin's
					// minStoryFlag; after that it shows On with a notification.
					_villagerPin.SetState((storyflag < _villagerPin.minStoryFlag)? PinData.State.Off: PinData.State.On);
					// Stays selectable even while Off, although CanSnapToPin skips Off pins.
					_villagerPin.SetSelectable(true);
					_villagerPin.DisplayNotification = true;
					if (_KibblinBoxPin != null)
					{
						_KibblinBoxPin.SetState(PinData.State.Off);
						_KibblinBoxPin.SetSelectable(false);
						_KibblinBoxPin.DisplayNotification = false;
					}
					break;
				// For example, an Active quest with entry 2 at Success shows a Complete box pin
				// beside an On villager pin.
				case QuestState.Active:
					_villagerPin.SetState(PinData.State.On);
					_villagerPin.SetSelectable(true);
					_villagerPin.DisplayNotification = false;
					if (_KibblinBoxPin != null)
					{
						_KibblinBoxPin.SetState(kboxfull ?PinData.State.Complete : PinData.State.On);
						_KibblinBoxPin.SetSelectable(true);
						_KibblinBoxPin.DisplayNotification = false;
					}
					break;
				case QuestState.Success:
					_villagerPin.SetState(PinData.State.Complete);
					_villagerPin.SetSelectable(true);
					_villagerPin.DisplayNotification = false;
					if (_KibblinBoxPin != null)
					{
						_KibblinBoxPin.SetState(PinData.State.Complete);
						_KibblinBoxPin.SetSelectable(true);
						_KibblinBoxPin.DisplayNotification = false;
					}
					break;
				// Marks the box pin Complete regardless of kboxfull and flags the villager pin
				// with a notification.
				case QuestState.Grantable:
					_villagerPin.SetState(PinData.State.On);
					_villagerPin.SetSelectable(true);
					_villagerPin.DisplayNotification = true;
					if (_KibblinBoxPin != null)
					{
						_KibblinBoxPin.SetState(PinData.State.Complete);
						_KibblinBoxPin.SetSelectable(true);
						_KibblinBoxPin.DisplayNotification = false;
					}
					break;
			}
		}
}
}
