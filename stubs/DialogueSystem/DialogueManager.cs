// Stand-in for the Dialogue System's manager (PixelCrushers.DialogueSystem: DialogueManager, DialogueSystemController,
// ConversationState, Subtitle, FormattedText): working replacement that runs conversations of the master database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public enum ContinueButtonMode { Never, Always, Optional }

    [Serializable]
    public class DisplaySettings
    {
        [Serializable]
        public class SubtitleSettings
        {
            public ContinueButtonMode continueButton = ContinueButtonMode.Never;
            public float subtitleCharsPerSecond = 30;
            public float minSubtitleSeconds = 2;
        }
        [Serializable] public class CameraSettings { public string defaultSequence = "Delay({{end}})"; }

        public SubtitleSettings subtitleSettings = new SubtitleSettings();
        public CameraSettings cameraSettings = new CameraSettings();
    }

    public class CharacterInfo
    {
        public int id;
        public string nameInDatabase;
        public string Name;
        public Transform transform;
        public bool isPlayer;
        public CharacterInfo(int id, string nameInDatabase, Transform transform, bool isPlayer)
        {
            this.id = id; this.nameInDatabase = nameInDatabase; this.transform = transform; this.isPlayer = isPlayer;
            var display = DialogueLua.GetActorField(nameInDatabase, "Display Name").asString;
            Name = string.IsNullOrEmpty(display) ? nameInDatabase : display;
        }
    }

    public class EmphasisSetting { }

    public class FormattedText
    {
        public string text = string.Empty;
        public FormattedText(string text) { this.text = text ?? string.Empty; }

        static readonly Regex s_var = new Regex(@"\[var=([^\]]+)\]");
        static readonly Regex s_lua = new Regex(@"\[lua\((.*?)\)\]");
        static readonly Regex s_tags = new Regex(@"\[/?(em\d|pic=[^\]]*|pica=[^\]]*|picc=[^\]]*|position=[^\]]*|panel=[^\]]*|nochange|f|auto|a)\]");

        /// <summary>
        /// Emphasis settings are ignored, and markup tags such as [em1], [pic=...], [position=...]
        /// and [panel=...] are simply removed; the library's parser records them on the result
        /// instead. [var=...] is replaced before [lua(...)], so a variable's value can feed a Lua
        /// expression.
        /// </summary>
        public static FormattedText Parse(string rawText, EmphasisSetting[] emphasisSettings = null)
        {
            if (string.IsNullOrEmpty(rawText)) return new FormattedText(string.Empty);
            var s = s_var.Replace(rawText, m => DialogueLua.GetVariable(m.Groups[1].Value.Trim()).asString);
            s = s_lua.Replace(s, m => Lua.Run("return " + m.Groups[1].Value).asString);
            s = s_tags.Replace(s, string.Empty);
            return new FormattedText(s);
        }
    }

    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public CharacterInfo listenerInfo;
        public FormattedText formattedText;
        public string sequence;
        public DialogueEntry dialogueEntry;
    }

    public class Response
    {
        public FormattedText formattedText;
        public DialogueEntry destinationEntry;
        public Response(FormattedText formattedText, DialogueEntry destinationEntry) { this.formattedText = formattedText; this.destinationEntry = destinationEntry; }
    }

    public class ConversationState
    {
        public Subtitle subtitle;
        public Response[] npcResponses = new Response[0];
        public Response[] pcResponses = new Response[0];
        public bool hasNPCResponse => npcResponses.Length > 0;
        public bool hasPCResponses => pcResponses.Length > 0;
        public bool hasAnyResponses => hasNPCResponse || hasPCResponses;
    }

    public static class DialogueManager
    {
        static DialogueSystemController s_instance;
        static DialogueManager() { Engine.OnReset += () => { s_instance = null; lastAlert = null; }; }

        public static string lastAlert;
        public static bool hasInstance => s_instance != null;
        public static DialogueSystemController instance
        {
            get
            {
                if (s_instance == null) s_instance = UnityEngine.Object.FindObjectOfType<DialogueSystemController>();
                if (s_instance == null)
                {
                    var go = new GameObject("Dialogue Manager");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    DialogueSystemController.creatingLazily = true;
                    try { s_instance = go.AddComponent<DialogueSystemController>(); }
                    finally { DialogueSystemController.creatingLazily = false; }
                    s_instance.createdLazily = true;
                }
                return s_instance;
            }
            internal set => s_instance = value;
        }

        public static DialogueDatabase masterDatabase => instance.masterDatabase;
        public static StandardDialogueUI standardDialogueUI => instance.dialogueUI as StandardDialogueUI;
        public static bool isConversationActive => hasInstance && s_instance.isConversationActive;
        public static ConversationState currentConversationState => hasInstance ? s_instance.currentConversationState : null;
        public static Transform currentActor => hasInstance ? s_instance.currentActor : null;
        public static string lastConversationStarted => hasInstance ? s_instance.lastConversationStarted : string.Empty;

        public static void AddDatabase(DialogueDatabase database) => instance.AddDatabase(database);
        public static void ResetDatabase(DatabaseResetOptions databaseResetOptions) => instance.ResetDatabase(databaseResetOptions);
        public static void StartConversation(string title) => instance.StartConversation(title, null, null, -1);
        public static void StartConversation(string title, Transform actor, Transform conversant) => instance.StartConversation(title, actor, conversant, -1);
        public static void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID)
            => instance.StartConversation(title, actor, conversant, initialDialogueEntryID);
        public static void StopConversation() { if (hasInstance) s_instance.StopConversation(); }
        public static void StopAllConversations() { if (hasInstance) s_instance.StopConversation(); }
        public static void ShowAlert(string message) => instance.ShowAlert(message, 0);
        public static void ShowAlert(string message, float duration) => instance.ShowAlert(message, duration);
        public static Sequencer PlaySequence(string sequence) => instance.PlaySequence(sequence, null, null);
        public static Sequencer PlaySequence(string sequence, Transform speaker, Transform listener) => instance.PlaySequence(sequence, speaker, listener);
    }

    public class DialogueSystemController : MonoBehaviour
    {
        class ActiveConversation
        {
            public Conversation conversation;
            public Transform actor, conversant;
            public ConversationState state;
            public bool waitingForContinue, continueRequested;
        }

        internal static bool creatingLazily;
        internal bool createdLazily;

        public DialogueDatabase initialDatabase;
        public DisplaySettings displaySettings = new DisplaySettings();
        public AbstractDialogueUI dialogueUI;
        public bool interruptActiveConversations;

        DialogueDatabase m_master;
        readonly List<DialogueDatabase> m_loaded = new List<DialogueDatabase>();
        ActiveConversation m_active;
        Sequencer m_sequencer;
        ContinueButtonMode? m_originalContinueMode;

        public string lastConversationStarted { get; private set; } = string.Empty;
        public bool isConversationActive => m_active != null;
        public ConversationState currentConversationState => m_active?.state;
        public Transform currentActor => m_active?.actor;

        public DialogueDatabase masterDatabase
        {
            get
            {
                if (m_master == null) m_master = ScriptableObject.CreateInstance<DialogueDatabase>();
                if (initialDatabase != null && !m_loaded.Contains(initialDatabase)) AddDatabase(initialDatabase);
                return m_master;
            }
        }

        void Awake()
        {
            if (!creatingLazily && DialogueManager.hasInstance && DialogueManager.instance != this)
            {
                var old = DialogueManager.instance;
                if (!old.createdLazily) { Destroy(gameObject); return; }
                Destroy(old.gameObject);
            }
            DialogueManager.instance = this;
            if (dialogueUI == null) dialogueUI = GetComponentInChildren<AbstractDialogueUI>(true);
            if (dialogueUI == null) dialogueUI = gameObject.AddComponent<StandardDialogueUI>();
            // Adds a DialogueSystemSaver keyed "ds" when none is present, which the library's
            // controller does not do on its own.
            if (GetComponent<DialogueSystemSaver>() == null) gameObject.AddComponent<DialogueSystemSaver>().key = "ds";
            var _ = masterDatabase;
        }

        void OnDestroy()
        {
            if (DialogueManager.hasInstance && DialogueManager.instance == this) DialogueManager.instance = null;
        }

        void Update()
        {
            if (m_active != null && m_active.continueRequested)
            {
                m_active.continueRequested = false;
                Advance(m_active);
            }
        }

        public void AddDatabase(DialogueDatabase database)
        {
            if (database == null || m_loaded.Contains(database)) return;
            if (m_master == null) m_master = ScriptableObject.CreateInstance<DialogueDatabase>();
            m_loaded.Add(database);
            m_master.Add(database);
            DialogueLua.AddDatabase(database);
        }

        /// <summary>
        /// The option is ignored: Lua is cleared and reloaded from the master database, which holds
        /// every database added so far. RevertToDefault therefore keeps all loaded databases here,
        /// where the library would fall back to the initial database.
        /// </summary>
        public void ResetDatabase(DatabaseResetOptions options)
        {
            var db = masterDatabase;
            DialogueLua.Reset();
            DialogueLua.AddDatabase(db);
        }

        public void SetLanguage(string language) => Localization.language = language ?? string.Empty;

        public void ShowAlert(string message, float duration)
        {
            if (string.IsNullOrEmpty(message)) return;
            DialogueManager.lastAlert = message;
            if (dialogueUI != null) dialogueUI.ShowAlert(message, duration);
        }

        public Sequencer PlaySequence(string sequence, Transform speaker, Transform listener)
        {
            var go = new GameObject("Sequencer");
            go.transform.SetParent(transform, false);
            var seq = go.AddComponent<Sequencer>();
            seq.PlaySequence(sequence, speaker, listener, () => { if (go != null) Destroy(go); });
            return seq;
        }

        internal void SetContinueMode(string arg)
        {
            var s = displaySettings.subtitleSettings;
            if (string.Equals(arg, "original", StringComparison.OrdinalIgnoreCase))
            {
                if (m_originalContinueMode.HasValue) s.continueButton = m_originalContinueMode.Value;
                return;
            }
            if (!m_originalContinueMode.HasValue) m_originalContinueMode = s.continueButton;
            s.continueButton = string.Equals(arg, "false", StringComparison.OrdinalIgnoreCase) ? ContinueButtonMode.Never : ContinueButtonMode.Always;
        }

        internal void RequestContinue() { if (m_active != null) m_active.continueRequested = true; }

        internal void OnContinue() { if (m_active != null) Advance(m_active); }

        /// <summary>
        /// Only one conversation can be active at a time. Another start is refused with a warning,
        /// or it first stops the current one when interruptActiveConversations is set, whereas the
        /// library can run simultaneous conversations when that is allowed.
        /// </summary>
        public void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID)
        {
            if (m_active != null)
            {
                if (!interruptActiveConversations)
                {
                    if (DialogueDebug.LogWarnings) Debug.LogWarning(DialogueDebug.Prefix + ": Another conversation is already active. Not starting '" + title + "'.");
                    return;
                }
                StopConversation();
            }
            var db = masterDatabase;
            var conversation = db.GetConversation(title);
            if (conversation == null) { Debug.LogWarning(DialogueDebug.Prefix + ": Conversation '" + title + "' not found in database."); return; }
            var entry = initialDialogueEntryID >= 0 ? conversation.GetDialogueEntry(initialDialogueEntryID) : conversation.GetFirstDialogueEntry();
            if (entry == null) { Debug.LogWarning(DialogueDebug.Prefix + ": Conversation '" + title + "' has no entry " + initialDialogueEntryID + "."); return; }
            var actorAsset = db.GetActor(conversation.ActorID);
            var conversantAsset = db.GetActor(conversation.ConversantID);
            if (actor == null && actorAsset != null) actor = FindActorTransform(actorAsset.Name);
            if (conversant == null && conversantAsset != null) conversant = FindActorTransform(conversantAsset.Name);
            var conv = m_active = new ActiveConversation { conversation = conversation, actor = actor, conversant = conversant };
            lastConversationStarted = title;
            DialogueLua.SetVariable("Actor", actorAsset?.Name ?? string.Empty);
            DialogueLua.SetVariable("Conversant", conversantAsset?.Name ?? string.Empty);
            Notify(conv, "OnConversationStart");
            if (m_active == conv) Enter(conv, entry);
        }

        public void StopConversation()
        {
            var conv = m_active;
            if (conv == null) return;
            m_active = null;
            if (m_sequencer != null) m_sequencer.Stop();
            Notify(conv, "OnConversationEnd");
        }

        static Transform FindActorTransform(string actorName)
        {
            var da = DialogueActor.FindByActorName(actorName);
            if (da != null) return da.transform;
            var go = string.IsNullOrEmpty(actorName) ? null : GameObject.Find(actorName);
            return go != null ? go.transform : null;
        }

        void Notify(ActiveConversation conv, string message, object lineArg = null)
        {
            if (conv.actor != null) conv.actor.gameObject.SendMessage(message, lineArg ?? conv.conversant, SendMessageOptions.DontRequireReceiver);
            if (conv.conversant != null && conv.conversant != conv.actor)
                conv.conversant.gameObject.SendMessage(message, lineArg ?? conv.actor, SendMessageOptions.DontRequireReceiver);
            if (this != null && gameObject.activeInHierarchy) gameObject.BroadcastMessage(message, lineArg ?? conv.actor, SendMessageOptions.DontRequireReceiver);
        }

        Sequencer ConversationSequencer
        {
            get
            {
                if (m_sequencer == null)
                {
                    var go = new GameObject("Conversation Sequencer");
                    go.transform.SetParent(transform, false);
                    m_sequencer = go.AddComponent<Sequencer>();
                }
                return m_sequencer;
            }
        }

        void Enter(ActiveConversation conv, DialogueEntry entry)
        {
            for (int guard = 0; entry != null && guard < 200; guard++)
            {
                if (entry.conversationID != conv.conversation.id && entry.conversationID > 0)
                    conv.conversation = masterDatabase.GetConversation(entry.conversationID) ?? conv.conversation;
                Lua.Run(entry.userScript, DialogueDebug.LogInfo);
                if (m_active != conv) return;
                var state = conv.state = BuildState(conv, entry);
                conv.waitingForContinue = false;
                Notify(conv, "OnConversationLine", state.subtitle);
                if (m_active != conv) return;
                var alert = DialogueLua.GetVariable("Alert").asString;
                if (!string.IsNullOrEmpty(alert)) { DialogueLua.SetVariable("Alert", string.Empty); ShowAlert(alert, 0); }
                var sequence = entry.currentSequence;
                if (string.IsNullOrWhiteSpace(sequence) && (entry.isGroup || string.IsNullOrEmpty(state.subtitle.formattedText.text)))
                {
                    entry = NextEntry(conv);
                    if (entry == null) { StopConversation(); return; }
                    continue;
                }
                if (string.IsNullOrWhiteSpace(sequence)) sequence = displaySettings.cameraSettings.defaultSequence;
                else sequence = sequence.Replace("{{default}}", displaySettings.cameraSettings.defaultSequence);
                state.subtitle.sequence = sequence;
                var s = displaySettings.subtitleSettings;
                var seq = ConversationSequencer;
                seq.subtitleEndTime = Mathf.Max(s.minSubtitleSeconds, state.subtitle.formattedText.text.Length / Mathf.Max(1f, s.subtitleCharsPerSecond));
                seq.PlaySequence(sequence, state.subtitle.speakerInfo.transform, state.subtitle.listenerInfo.transform, () => OnSequenceFinished(conv, state));
                return;
            }
        }

        void OnSequenceFinished(ActiveConversation conv, ConversationState state)
        {
            if (m_active != conv || conv.state != state) return;
            bool needsContinue = displaySettings.subtitleSettings.continueButton == ContinueButtonMode.Always
                && !string.IsNullOrEmpty(state.subtitle.formattedText.text);
            if (needsContinue) conv.waitingForContinue = true;
            else Advance(conv);
        }

        void Advance(ActiveConversation conv)
        {
            if (m_active != conv) return;
            conv.continueRequested = false; // a continue asked for a line is spent when the line is left
            if (m_sequencer != null) m_sequencer.Stop();
            var next = NextEntry(conv);
            if (next == null) StopConversation();
            else Enter(conv, next);
        }

        /// <summary>
        /// Follows the first outgoing link whose destination conditions pass, whether that entry
        /// belongs to the player or not, and never waits for a response choice. The library orders
        /// links by condition priority and can show a response menu when player responses are
        /// offered.
        /// </summary>
        DialogueEntry NextEntry(ActiveConversation conv)
        {
            var entry = conv.state?.subtitle?.dialogueEntry;
            if (entry == null) return null;
            foreach (var link in entry.outgoingLinks)
            {
                var dest = masterDatabase.GetDialogueEntry(link);
                if (dest != null && Lua.IsTrue(dest.conditionsString)) return dest;
            }
            return null;
        }

        CharacterInfo Info(ActiveConversation conv, int actorID)
        {
            var actor = masterDatabase.GetActor(actorID);
            var name = actor?.Name ?? string.Empty;
            Transform t = actorID == conv.conversation.ActorID ? conv.actor
                : actorID == conv.conversation.ConversantID ? conv.conversant : FindActorTransform(name);
            return new CharacterInfo(actorID, name, t, actor != null && actor.IsPlayer);
        }

        ConversationState BuildState(ActiveConversation conv, DialogueEntry entry)
        {
            var state = new ConversationState
            {
                subtitle = new Subtitle
                {
                    speakerInfo = Info(conv, entry.ActorID),
                    listenerInfo = Info(conv, entry.ConversantID),
                    formattedText = FormattedText.Parse(entry.currentDialogueText),
                    sequence = entry.currentSequence,
                    dialogueEntry = entry
                }
            };
            var npc = new List<Response>();
            var pc = new List<Response>();
            foreach (var link in entry.outgoingLinks)
            {
                var dest = masterDatabase.GetDialogueEntry(link);
                if (dest == null || !Lua.IsTrue(dest.conditionsString)) continue;
                var text = string.IsNullOrEmpty(dest.currentMenuText) ? dest.currentDialogueText : dest.currentMenuText;
                var r = new Response(FormattedText.Parse(text), dest);
                if (masterDatabase.GetActor(dest.ActorID)?.IsPlayer == true) pc.Add(r); else npc.Add(r);
            }
            state.npcResponses = npc.ToArray();
            state.pcResponses = pc.ToArray();
            return state;
        }
    }

    public class DialogueSystemSaver : Saver
    {
        public override string RecordData() => DialogueLua.SerializeTables();
        public override void ApplyData(string s)
        {
            if (string.IsNullOrEmpty(s)) return;
            DialogueManager.ResetDatabase(DatabaseResetOptions.RevertToDefault);
            DialogueLua.DeserializeTables(s);
        }
        public override void OnRestartGame() => DialogueManager.ResetDatabase(DatabaseResetOptions.RevertToDefault);
    }
}
