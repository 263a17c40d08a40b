// Stand-in for the Dialogue System's sequencer (PixelCrushers.DialogueSystem: Sequencer, SequencerCommand):
// working replacement; parses "Command(args)@time" lists, runs SequencerCommand<Name> classes and a few built-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem
{
    public class QueuedSequencerCommand
    {
        public string command;
        public string[] parameters;
        public float startTime;
        public string messageToWaitFor;
        public string endMessage;
        public bool required;
    }

    public class Sequencer : MonoBehaviour
    {
        static readonly List<Sequencer> s_active = new List<Sequencer>();
        static readonly Dictionary<string, Type> s_commandTypes = new Dictionary<string, Type>();
        static Sequencer() { Engine.OnReset += () => s_active.Clear(); }

        readonly List<QueuedSequencerCommand> m_queued = new List<QueuedSequencerCommand>();
        readonly List<SequencerCommand> m_active = new List<SequencerCommand>();
        readonly List<(float end, string endMessage)> m_delays = new List<(float, string)>();
        float m_startTime;
        int m_generation;
        bool m_playing;
        Action m_onFinished;

        public Transform speaker { get; set; }
        public Transform listener { get; set; }
        public float subtitleEndTime { get; set; }
        public bool isPlaying => m_playing;

        public static void Message(string message)
        {
            foreach (var s in s_active.ToList()) if (s != null) s.OnSequencerMessage(message);
        }

        public void PlaySequence(string sequence, Transform speaker, Transform listener, Action onFinished)
        {
            Stop();
            int gen = ++m_generation;
            this.speaker = speaker;
            this.listener = listener;
            m_onFinished = onFinished;
            // All timing here follows Time.unscaledTime, so start times and Delay ignore
            // Time.timeScale; the Dialogue System reads DialogueTime instead, which in its
            // gameplay mode follows scaled time.
            m_startTime = Time.unscaledTime;
            m_queued.AddRange(Parse(sequence, subtitleEndTime));
            m_playing = true;
            if (!s_active.Contains(this)) s_active.Add(this);
            Dispatch(gen);
        }

        public void Stop()
        {
            m_generation++;
            var required = m_queued.Where(q => q.required).ToList();
            m_queued.Clear();
            m_delays.Clear();
            foreach (var q in required) Activate(q, true);
            foreach (var c in m_active.ToList()) if (c != null) Destroy(c.gameObject);
            m_active.Clear();
            m_playing = false;
            m_onFinished = null;
        }

        public void OnSequencerMessage(string message)
        {
            if (!m_playing) return;
            int gen = m_generation;
            foreach (var q in m_queued.Where(q => q.messageToWaitFor == message).ToList())
            {
                q.messageToWaitFor = null;
                q.startTime = Time.unscaledTime - m_startTime;
            }
            Dispatch(gen);
        }

        void Update()
        {
            if (!m_playing) return;
            int gen = m_generation;
            Dispatch(gen);
            if (gen != m_generation) return;
            float now = Time.unscaledTime;
            foreach (var d in m_delays.Where(d => now >= d.end).ToList())
            {
                m_delays.Remove(d);
                if (!string.IsNullOrEmpty(d.endMessage)) Message(d.endMessage);
                if (gen != m_generation) return;
            }
            foreach (var c in m_active.ToList())
            {
                if (c != null && c.isPlaying) continue;
                m_active.Remove(c);
                if (c != null && !string.IsNullOrEmpty(c.endMessage)) Message(c.endMessage);
                if (gen != m_generation) return;
            }
            if (m_queued.Count == 0 && m_active.Count == 0 && m_delays.Count == 0)
            {
                m_playing = false;
                var cb = m_onFinished;
                m_onFinished = null;
                cb?.Invoke();
            }
        }

        void OnDestroy()
        {
            Stop();
            s_active.Remove(this);
        }

        void Dispatch(int gen)
        {
            float elapsed = Time.unscaledTime - m_startTime;
            foreach (var q in m_queued.ToList())
            {
                if (gen != m_generation) return;
                if (q.messageToWaitFor != null || q.startTime > elapsed + 0.0001f) continue;
                m_queued.Remove(q);
                Activate(q, false);
            }
        }

        void Activate(QueuedSequencerCommand q, bool stopImmediately)
        {
            if (DialogueDebug.LogInfo) Debug.Log(DialogueDebug.Prefix + ": Sequencer.Play( " + q.command + "(" + string.Join(", ", q.parameters) + ") )");
            if (RunBuiltIn(q, stopImmediately)) return;
            var type = FindCommandType(q.command);
            if (type == null)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(DialogueDebug.Prefix + ": Sequencer: can't find any built-in sequencer command named " + q.command + "() or a sequencer command component named SequencerCommand" + q.command + "()");
                return;
            }
            var holder = new GameObject("SequencerCommand" + q.command);
            holder.SetActive(false);
            holder.transform.SetParent(transform, false);
            var cmd = (SequencerCommand)holder.AddComponent(type);
            cmd.Initialize(this, q.endMessage, speaker, listener, q.parameters);
            m_active.Add(cmd);
            holder.SetActive(true);
            if (stopImmediately) Destroy(holder);
        }

        bool RunBuiltIn(QueuedSequencerCommand q, bool stopImmediately)
        {
            var p = q.parameters;
            string P(int i) => i < p.Length ? p[i] : string.Empty;
            // Only the command names in this switch run without a component; any other name needs
            // a SequencerCommand class of that name or is skipped with a warning, whereas the
            // Dialogue System also handles commands such as Camera() and Audio() itself.
            switch (q.command)
            {
                case "None": break;
                case "Delay":
                    float.TryParse(P(0), NumberStyles.Float, CultureInfo.InvariantCulture, out var secs);
                    if (!stopImmediately) { m_delays.Add((Time.unscaledTime + secs, q.endMessage)); return true; }
                    break;
                case "LoadLevel":
                    SaveSystem.LoadScene(string.IsNullOrEmpty(P(1)) ? P(0) : P(0) + "@" + P(1));
                    break;
                case "SetContinueMode":
                    DialogueManager.instance.SetContinueMode(P(0));
                    break;
                case "Continue":
                    DialogueManager.instance.RequestContinue();
                    break;
                case "SendMessage":
                    var target = SequencerCommand.FindSubject(P(2), speaker, listener, null);
                    var go = target != null ? target.gameObject : speaker != null ? speaker.gameObject : null;
                    if (go != null)
                    {
                        if (P(3) == "broadcast") go.BroadcastMessage(P(0), string.IsNullOrEmpty(P(1)) ? null : P(1), SendMessageOptions.DontRequireReceiver);
                        else go.SendMessage(P(0), string.IsNullOrEmpty(P(1)) ? null : P(1), SendMessageOptions.DontRequireReceiver);
                    }
                    break;
                case "SetActive":
                    var subject = SequencerCommand.FindSubject(P(0), speaker, listener, null, true);
                    if (subject != null)
                        subject.gameObject.SetActive(P(1) == "flip" ? !subject.gameObject.activeSelf : !string.Equals(P(1), "false", StringComparison.OrdinalIgnoreCase));
                    break;
                default: return false;
            }
            if (!string.IsNullOrEmpty(q.endMessage) && !stopImmediately) Message(q.endMessage);
            return true;
        }

        static Type FindCommandType(string name)
        {
            if (s_commandTypes.TryGetValue(name, out var t)) return t;
            var full = "SequencerCommand" + name;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                t = types.FirstOrDefault(x => x.Name == full && typeof(SequencerCommand).IsAssignableFrom(x) && !x.IsAbstract);
                if (t != null) break;
            }
            if (t != null) s_commandTypes[name] = t;
            return t;
        }

        public static List<QueuedSequencerCommand> Parse(string sequence, float endTime = 0)
        {
            var list = new List<QueuedSequencerCommand>();
            if (string.IsNullOrWhiteSpace(sequence)) return list;
            sequence = sequence.Replace("{{end}}", endTime.ToString(CultureInfo.InvariantCulture));
            foreach (var raw in SplitTopLevel(sequence, ';'))
            {
                var s = raw.Trim();
                if (s.Length == 0 || s.StartsWith("//")) continue;
                var q = new QueuedSequencerCommand();
                if (s.StartsWith("required ")) { q.required = true; s = s.Substring(9).Trim(); }
                int open = s.IndexOf('(');
                int close = MatchingParen(s, open);
                if (open < 0 || close < 0) { q.command = s; q.parameters = new string[0]; }
                else
                {
                    q.command = s.Substring(0, open).Trim();
                    var args = s.Substring(open + 1, close - open - 1);
                    q.parameters = args.Trim().Length == 0 ? new string[0] : SplitTopLevel(args, ',').Select(a => a.Trim().Trim('"')).ToArray();
                    var rest = s.Substring(close + 1).Trim();
                    int arrow = rest.IndexOf("->Message(", StringComparison.Ordinal);
                    if (arrow >= 0)
                    {
                        int e = rest.IndexOf(')', arrow);
                        q.endMessage = rest.Substring(arrow + 10, e - arrow - 10).Trim().Trim('"');
                        rest = rest.Remove(arrow, e - arrow + 1).Trim();
                    }
                    if (rest.StartsWith("@Message(", StringComparison.Ordinal))
                        q.messageToWaitFor = rest.Substring(9, rest.IndexOf(')') - 9).Trim().Trim('"');
                    else if (rest.StartsWith("@"))
                        float.TryParse(rest.Substring(1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out q.startTime);
                }
                list.Add(q);
            }
            return list;
        }

        static int MatchingParen(string s, int open)
        {
            if (open < 0) return -1;
            int depth = 0; bool quoted = false;
            for (int i = open; i < s.Length; i++)
            {
                if (s[i] == '"') quoted = !quoted;
                else if (!quoted && s[i] == '(') depth++;
                else if (!quoted && s[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }

        static IEnumerable<string> SplitTopLevel(string s, char separator)
        {
            var sb = new StringBuilder();
            int depth = 0; bool quoted = false;
            foreach (var c in s)
            {
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                if (c == separator && depth == 0 && !quoted) { yield return sb.ToString(); sb.Clear(); }
                else sb.Append(c);
            }
            if (sb.Length > 0) yield return sb.ToString();
        }
    }
}

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public abstract class SequencerCommand : MonoBehaviour
    {
        protected Sequencer sequencer { get; private set; }
        protected Transform speaker { get; private set; }
        protected Transform listener { get; private set; }
        protected string[] parameters { get; private set; } = new string[0];
        public string endMessage { get; private set; }
        public bool isPlaying { get; private set; } = true;

        public void Initialize(Sequencer sequencer, string endMessage, Transform speaker, Transform listener, params string[] parameters)
        {
            this.sequencer = sequencer;
            this.endMessage = endMessage;
            this.speaker = speaker;
            this.listener = listener;
            this.parameters = parameters ?? new string[0];
        }

        protected virtual void Stop()
        {
            isPlaying = false;
            if (gameObject.name.StartsWith("SequencerCommand")) Destroy(gameObject); else Destroy(this);
        }

        protected string GetParameter(int i)
            => parameters != null && i >= 0 && i < parameters.Length ? parameters[i] : null;

        protected float GetParameterAsFloat(int i, float defaultValue = 0)
            => float.TryParse(GetParameter(i), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
        protected int GetParameterAsInt(int i)
            => int.TryParse(GetParameter(i), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
        protected bool GetParameterAsBool(int i)
            => bool.TryParse(GetParameter(i), out var b) && b;

        protected Transform GetSubject(int i, Transform defaultSubject) => FindSubject(GetParameter(i), speaker, listener, defaultSubject);

        public static Transform FindSubject(string specifier, Transform speaker, Transform listener, Transform defaultSubject, bool includeInactive = false)
        {
            if (string.IsNullOrEmpty(specifier)) return defaultSubject;
            if (string.Equals(specifier, "speaker", StringComparison.OrdinalIgnoreCase)) return speaker != null ? speaker : defaultSubject;
            if (string.Equals(specifier, "listener", StringComparison.OrdinalIgnoreCase)) return listener != null ? listener : defaultSubject;
            GameObject go = null;
            if (specifier.StartsWith("tag=")) go = GameObject.FindWithTag(specifier.Substring(4));
            else
            {
                var actor = DialogueActor.FindByActorName(specifier);
                if (actor != null) return actor.transform;
                go = GameObject.Find(specifier);
                if (go == null && includeInactive)
                    go = Engine.AllGameObjects.FirstOrDefault(g => g.name == specifier);
            }
            return go != null ? go.transform : defaultSubject;
        }
    }

    public abstract class BaseMasterAudioSequencerCommand : SequencerCommand
    {
        public const string AllKeyword = "all";
    }
}
