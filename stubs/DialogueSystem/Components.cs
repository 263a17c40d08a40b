// Stand-in for the Dialogue System's scene components (PixelCrushers.DialogueSystem: DialogueActor, DialogueSystemTrigger,
// Usable, ProximitySelector, dialogue UI bases, editor popup attributes): working where the game relies on them, else plain.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers.DialogueSystem
{
    public class VariablePopupAttribute : PropertyAttribute { public VariablePopupAttribute(bool showFilter = false) { } }
    public class ConversationPopupAttribute : PropertyAttribute { public ConversationPopupAttribute(bool showFilter = false) { } }
    public class QuestPopupAttribute : PropertyAttribute { }
    public class ActorPopupAttribute : PropertyAttribute { }

    public class DialogueActor : MonoBehaviour
    {
        [Serializable]
        public class StandardDialogueUISettings
        {
            public bool overrideDialogueCamTarget;
            public Transform CamTarget;
        }

        static readonly List<DialogueActor> s_actors = new List<DialogueActor>();
        static DialogueActor() { Engine.OnReset += () => s_actors.Clear(); }

        [ActorPopup] public string actor = string.Empty;
        public StandardDialogueUISettings standardDialogueUISettings = new StandardDialogueUISettings();

        protected virtual void OnEnable() { if (!s_actors.Contains(this)) s_actors.Add(this); }
        protected virtual void OnDisable() => s_actors.Remove(this);

        public string GetActorName()
        {
            var actorName = string.IsNullOrEmpty(actor) ? name : actor;
            var display = DialogueLua.GetActorField(actorName, "Display Name").asString;
            return string.IsNullOrEmpty(display) ? actorName : display;
        }

        public static DialogueActor FindByActorName(string actorName)
            => string.IsNullOrEmpty(actorName) ? null : s_actors.FirstOrDefault(a => a != null && a.actor == actorName);
    }

    [Serializable]
    public class Condition
    {
        public string[] luaConditions = new string[0];
        public string[] acceptedTags = new string[0];
        /// <summary>
        /// Only Lua conditions and accepted tags are tested here. The library's Condition also
        /// checks quest conditions and accepted GameObjects, which this class does not have.
        /// </summary>
        public bool IsTrue(Transform interactor)
            => luaConditions.All(c => Lua.IsTrue(c)) && (acceptedTags.Length == 0 || (interactor != null && acceptedTags.Contains(interactor.tag)));
    }

    public enum DialogueSystemTriggerEvent { None = 0, OnTriggerEnter = 8, OnStart = 16, OnUse = 32, OnTriggerExit = 64, OnEnable = 2048 }

    public class DialogueSystemTrigger : MonoBehaviour
    {
        public DialogueSystemTriggerEvent trigger = DialogueSystemTriggerEvent.OnUse;
        public Condition condition = new Condition();
        public string luaCode = string.Empty;
        public string sequence = string.Empty;
        public Transform sequenceSpeaker, sequenceListener;
        public string alertMessage = string.Empty;
        [ConversationPopup] public string conversation = string.Empty;
        public Transform conversationActor, conversationConversant;
        public int startConversationEntryID = -1;
        public UnityEvent onExecute = new UnityEvent();

        protected virtual void Start() { if (trigger == DialogueSystemTriggerEvent.OnStart) TryStart(null); }
        protected virtual void OnEnable() { if (trigger == DialogueSystemTriggerEvent.OnEnable) TryStart(null); }
        protected virtual void OnTriggerEnter(Collider other) { if (trigger == DialogueSystemTriggerEvent.OnTriggerEnter) TryStart(other.transform); }
        protected virtual void OnTriggerExit(Collider other) { if (trigger == DialogueSystemTriggerEvent.OnTriggerExit) TryStart(other.transform); }

        public void OnUse() { if (enabled && trigger == DialogueSystemTriggerEvent.OnUse) TryStart(null); }
        public void OnUse(Transform actor) { if (enabled && trigger == DialogueSystemTriggerEvent.OnUse) TryStart(actor); }

        public void TryStart(Transform actor)
        {
            if (condition == null || condition.IsTrue(actor)) Fire(actor);
        }

        public virtual void Fire(Transform actor)
        {
            if (!string.IsNullOrEmpty(luaCode)) Lua.Run(luaCode, DialogueDebug.LogInfo);
            if (!string.IsNullOrEmpty(sequence))
                DialogueManager.PlaySequence(sequence, sequenceSpeaker != null ? sequenceSpeaker : transform, sequenceListener != null ? sequenceListener : actor);
            if (!string.IsNullOrEmpty(alertMessage)) DialogueManager.ShowAlert(FormattedText.Parse(alertMessage).text);
            if (!string.IsNullOrEmpty(conversation))
                DialogueManager.StartConversation(conversation, conversationActor != null ? conversationActor : actor,
                    conversationConversant != null ? conversationConversant : transform, startConversationEntryID);
            onExecute?.Invoke();
        }
    }

    public class Usable : MonoBehaviour
    {
        public UnityEvent onSelect = new UnityEvent();
        public UnityEvent onDeselect = new UnityEvent();
        public UnityEvent onUse = new UnityEvent();

        public virtual void OnSelectUsable() => onSelect?.Invoke();
        public virtual void OnDeselectUsable() => onDeselect?.Invoke();
        public virtual void OnUseUsable() => onUse?.Invoke();
    }

    public delegate void SelectedUsableObjectDelegate(Usable usable);
    public delegate void DeselectedUsableObjectDelegate(Usable usable);

    public class ProximitySelector : MonoBehaviour
    {
        public int _language = 1;
        public event SelectedUsableObjectDelegate SelectedUsableObject;
        public event DeselectedUsableObjectDelegate DeselectedUsableObject;

        readonly List<Usable> m_inRange = new List<Usable>();
        Usable m_current;

        public Usable CurrentUsable { get => m_current; set => m_current = value; }

        protected virtual void OnTriggerEnter(Collider other) => Enter(other.GetComponent<Usable>());
        protected virtual void OnTriggerStay(Collider other) { var u = other.GetComponent<Usable>(); if (u != null && !m_inRange.Contains(u)) Enter(u); }
        protected virtual void OnTriggerExit(Collider other) => Exit(other.GetComponent<Usable>());

        void Enter(Usable usable)
        {
            if (usable == null) return;
            m_inRange.Remove(usable);
            m_inRange.Add(usable);
            if (usable.enabled && usable.gameObject.activeInHierarchy) Select(usable);
        }

        void Exit(Usable usable)
        {
            if (usable == null) return;
            m_inRange.Remove(usable);
            if (usable == m_current) Deselect();
        }

        /// <summary>
        /// No use key or button is read here. The library's ProximitySelector calls
        /// UseCurrentSelection from Update when its use input is pressed, but in this stub some
        /// other component has to call UseCurrentSelection.
        /// </summary>
        protected virtual void Update()
        {
            m_inRange.RemoveAll(u => u == null || !u.gameObject.activeInHierarchy);
            if (m_current != null && m_current.enabled && m_current.gameObject.activeInHierarchy) return;
            if (!ReferenceEquals(m_current, null)) Deselect();
            var next = m_inRange.LastOrDefault(u => u.enabled);
            if (next != null) Select(next);
        }

        void Select(Usable usable)
        {
            if (usable == m_current) return;
            if (m_current != null) Deselect();
            m_current = usable;
            usable.OnSelectUsable();
            SelectedUsableObject?.Invoke(usable);
        }

        void Deselect()
        {
            var old = m_current;
            m_current = null;
            if (old == null) return;
            old.OnDeselectUsable();
            DeselectedUsableObject?.Invoke(old);
        }

        public virtual void UseCurrentSelection()
        {
            if (m_current == null || !m_current.enabled || !isActiveAndEnabled) return;
            m_current.OnUseUsable();
            if (m_current != null) m_current.gameObject.BroadcastMessage("OnUse", transform, SendMessageOptions.DontRequireReceiver);
        }

        public void ForceDeselect() => Deselect();

        public void ClearSelection()
        {
            m_current = null;
            m_inRange.Clear();
        }
    }

    public class SelectorUseStandardUIElements : MonoBehaviour
    {
        public bool controlsVisible { get; private set; }
        public void ShowControls() => controlsVisible = true;
        public void HideControls() => controlsVisible = false;
    }

    /// <summary>
    /// isPlaying is always false and Stop does nothing unless a subclass overrides them. The
    /// library declares these members abstract instead.
    /// </summary>
    public abstract class AbstractTypewriterEffect : MonoBehaviour
    {
        public virtual bool isPlaying => false;
        public virtual void Stop() { }
    }

    public abstract class AbstractDialogueUI : MonoBehaviour
    {
        public string alertMessage { get; protected set; }
        /// <summary>
        /// The duration is ignored and nothing is displayed; the message is only kept in
        /// alertMessage. The library's dialogue UI shows the alert on screen for the given time.
        /// </summary>
        public virtual void ShowAlert(string message, float duration) => alertMessage = message;
        public virtual void OnContinue() => OnContinueConversation();
        public virtual void OnContinueConversation() { if (DialogueManager.hasInstance) DialogueManager.instance.OnContinue(); }
    }

    public class StandardUISubtitlePanel : MonoBehaviour
    {
        public RectTransform panel;
    }

    [Serializable]
    public class StandardUISubtitleControls
    {
        public StandardUISubtitlePanel[] subtitlePanels = new StandardUISubtitlePanel[0];
        public StandardUISubtitlePanel defaultNPCSubtitlePanel, defaultPCSubtitlePanel;

        /// <summary>
        /// The library also consults the speaker's DialogueActor panel setting, but this choice
        /// uses only speakerInfo.isPlayer. It takes the default PC or NPC panel, then the first
        /// assigned panel. If there is still none and a manager exists, it creates a bare panel
        /// under the manager and stores it as the NPC default.
        /// </summary>
        public StandardUISubtitlePanel GetPanel(Subtitle subtitle, out DialogueActor dialogueActor)
        {
            var speaker = subtitle?.speakerInfo?.transform;
            dialogueActor = speaker != null ? speaker.GetComponent<DialogueActor>() : null;
            var panel = subtitle?.speakerInfo != null && subtitle.speakerInfo.isPlayer ? defaultPCSubtitlePanel : defaultNPCSubtitlePanel;
            if (panel == null) panel = subtitlePanels.FirstOrDefault(p => p != null);
            if (panel == null && DialogueManager.hasInstance)
            {
                var go = new GameObject("Subtitle Panel");
                go.transform.SetParent(DialogueManager.instance.transform, false);
                panel = defaultNPCSubtitlePanel = go.AddComponent<StandardUISubtitlePanel>();
            }
            return panel;
        }
    }

    [Serializable]
    public class StandardUIDialogueControls
    {
        public StandardUISubtitleControls standardSubtitleControls = new StandardUISubtitleControls();
    }

    public class StandardDialogueUI : AbstractDialogueUI
    {
        public StandardUIDialogueControls conversationUIElements = new StandardUIDialogueControls();
    }
    // The scene's Dialogue System Events: its UnityEvents run on the conversation messages its object receives.
    public class DialogueSystemEvents : MonoBehaviour
    {
        [Serializable] public class TransformEvent : UnityEvent<Transform> { }
        [Serializable]
        public class ConversationEvents
        {
            public TransformEvent onConversationStart = new TransformEvent();
            public TransformEvent onConversationEnd = new TransformEvent();
        }
        public ConversationEvents conversationEvents = new ConversationEvents();
        void OnConversationStart(Transform actor) => conversationEvents.onConversationStart.Invoke(actor);
        void OnConversationEnd(Transform actor) => conversationEvents.onConversationEnd.Invoke(actor);
    }
}

namespace PixelCrushers.DialogueSystem.Wrappers
{
    public class ProximitySelector : PixelCrushers.DialogueSystem.ProximitySelector { }
}

namespace PixelCrushers.DialogueSystem.UnityGUI
{
    public class GUIControl : MonoBehaviour { }
}
