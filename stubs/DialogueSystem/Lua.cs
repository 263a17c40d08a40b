// Stand-in for the Dialogue System's Lua layer (PixelCrushers.DialogueSystem: Lua, DialogueLua, QuestLog):
// working replacement on MoonSharp; one Script holds the Variable/Actor/Item(=Quest) tables that C# and Lua share.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueDebug
    {
        public static bool LogInfo = false;
        public static bool LogWarnings = true;
        public static string Prefix = "Dialogue System";
    }

    public static class SymbolExtensions
    {
        public static MethodInfo GetMethodInfo(Expression<Action> expression) => GetMethodInfo((LambdaExpression)expression);
        public static MethodInfo GetMethodInfo(LambdaExpression expression)
        {
            if (expression.Body is MethodCallExpression call) return call.Method;
            if (expression.Body is UnaryExpression u && u.Operand is MethodCallExpression inner) return inner.Method;
            throw new ArgumentException("Expression is not a method call: " + expression);
        }
    }

    public static class Lua
    {
        public class Result
        {
            public readonly DynValue value;
            public Result(DynValue value) { this.value = value ?? DynValue.Nil; }
            public bool isNil => value.IsNil() || value.Type == DataType.Void;
            public bool isString => value.Type == DataType.String;
            public bool isNumber => value.Type == DataType.Number;
            public bool isBool => value.Type == DataType.Boolean;
            public string asString => isNil ? string.Empty : isNumber ? value.Number.ToString(CultureInfo.InvariantCulture)
                : isBool ? (value.Boolean ? "true" : "false") : value.Type == DataType.String ? value.String : value.ToPrintString();
            public bool asBool => isBool ? value.Boolean : isNumber ? value.Number != 0 : isString && string.Equals(value.String.Trim(), "true", StringComparison.OrdinalIgnoreCase);
            public int asInt => (int)asDouble;
            public double asDouble => isNumber ? value.Number : isBool ? (value.Boolean ? 1 : 0)
                : isString && double.TryParse(value.String, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
            public string AsString => asString;
            public bool AsBool => asBool;
            public int AsInt => asInt;
            public override string ToString() => asString;
        }

        static readonly bool s_platformSet = SetPlatform();
        public static readonly Result noResult = new Result(DynValue.Nil);
        static Script s_script;
        static readonly Dictionary<string, DynValue> s_functions = new Dictionary<string, DynValue>();
        static Lua() { Engine.OnReset += () => { s_script = null; s_functions.Clear(); }; }

        // MoonSharp takes any loaded UnityEngine.* type for a Unity player; tell it it runs on plain .NET.
        static bool SetPlatform()
        {
            var t = typeof(DynValue).Assembly.GetType("MoonSharp.Interpreter.Platforms.PlatformAutoDetector");
            var flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            t?.GetField("m_AutoDetectionsDone", flags)?.SetValue(null, true);
            t?.GetProperty("IsRunningOnClr4", flags)?.SetValue(null, true);
            return true;
        }

        public static Script environment
        {
            get
            {
                if (s_script == null)
                {
                    s_script = new Script(CoreModules.Preset_Complete);
                    DialogueLua.InitTables(s_script);
                    foreach (var kv in s_functions) s_script.Globals[kv.Key] = kv.Value;
                }
                return s_script;
            }
        }

        public static Result Run(string luaCode, bool debug = false)
        {
            if (string.IsNullOrWhiteSpace(luaCode)) return noResult;
            try
            {
                if (debug) Debug.Log(DialogueDebug.Prefix + ": Lua(" + luaCode + ")");
                return new Result(environment.DoString(luaCode));
            }
            catch (InterpreterException e)
            {
                Debug.LogError(DialogueDebug.Prefix + ": Lua code '" + luaCode + "' threw exception '" + e.DecoratedMessage + "'");
                return noResult;
            }
        }

        public static bool IsTrue(string luaCondition)
            => string.IsNullOrWhiteSpace(luaCondition) || Run("return " + luaCondition).asBool;

        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            var pars = method.GetParameters();
            var fn = DynValue.NewCallback((ctx, args) =>
            {
                var values = new object[pars.Length];
                for (int i = 0; i < pars.Length; i++)
                    values[i] = ToClr(i < args.Count ? args[i] : DynValue.Nil, pars[i].ParameterType, pars[i]);
                object result;
                try { result = method.Invoke(method.IsStatic ? null : target, values); }
                catch (TargetInvocationException e) { throw new ScriptRuntimeException(e.InnerException?.ToString() ?? e.Message); }
                return method.ReturnType == typeof(void) ? DynValue.Nil : ToLua(result);
            }, functionName);
            s_functions[functionName] = fn;
            if (s_script != null) s_script.Globals[functionName] = fn;
        }

        static object ToClr(DynValue v, Type t, ParameterInfo p)
        {
            if (v.IsNil() && p.HasDefaultValue) return p.DefaultValue;
            if (t == typeof(string)) return v.IsNil() ? null : v.Type == DataType.Number ? v.Number.ToString(CultureInfo.InvariantCulture) : v.CastToString();
            if (t == typeof(bool)) return v.CastToBool() && !(v.Type == DataType.Number && v.Number == 0);
            if (t == typeof(double)) return v.CastToNumber() ?? 0.0;
            if (t == typeof(float)) return (float)(v.CastToNumber() ?? 0.0);
            if (t == typeof(int)) return (int)(v.CastToNumber() ?? 0.0);
            if (t == typeof(long)) return (long)(v.CastToNumber() ?? 0.0);
            if (t.IsEnum) return v.Type == DataType.String ? Enum.Parse(t, v.String, true) : Enum.ToObject(t, (int)(v.CastToNumber() ?? 0));
            return v.ToObject();
        }

        internal static DynValue ToLua(object o)
        {
            switch (o)
            {
                case null: return DynValue.Nil;
                case DynValue d: return d;
                case bool b: return DynValue.NewBoolean(b);
                case string s: return DynValue.NewString(s);
                case Enum e: return DynValue.NewString(e.ToString());
                case IConvertible c when o is double || o is float || o is int || o is long || o is short || o is byte || o is uint || o is decimal:
                    return DynValue.NewNumber(c.ToDouble(CultureInfo.InvariantCulture));
                default: return DynValue.NewString(o.ToString());
            }
        }
    }

    public static class DialogueLua
    {
        public static string StringToTableIndex(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            var chars = s.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if (" -\"'()[]{}<>?!,;:/\\+*&^%$#@~`=|".IndexOf(chars[i]) >= 0) chars[i] = '_';
            return new string(chars);
        }

        internal static void InitTables(Script s)
        {
            var item = new Table(s);
            s.Globals["Variable"] = new Table(s);
            s.Globals["Actor"] = new Table(s);
            s.Globals["Item"] = item;
            s.Globals["Quest"] = item;
            s.Globals["Location"] = new Table(s);
            s.Globals["Conversation"] = new Table(s);
            // Only these quest functions and ShowAlert are defined as Lua globals in this stub.
            // The library's Lua environment also registers further functions, such as those for
            // actor names, localized text and random elements, so Lua code calling one of those
            // gets a nil global here instead.
            s.Globals["CurrentQuestState"] = DynValue.NewCallback((c, a) => DynValue.NewString(QuestLog.CurrentQuestState(a[0].CastToString())));
            s.Globals["SetQuestState"] = DynValue.NewCallback((c, a) => { QuestLog.SetQuestState(a[0].CastToString(), a[1].CastToString()); return DynValue.Nil; });
            s.Globals["CurrentQuestEntryState"] = DynValue.NewCallback((c, a) =>
                DynValue.NewString(QuestLog.StateToString(QuestLog.GetQuestEntryState(a[0].CastToString(), (int)(a[1].CastToNumber() ?? 0)))));
            s.Globals["SetQuestEntryState"] = DynValue.NewCallback((c, a) =>
            { QuestLog.SetQuestEntryState(a[0].CastToString(), (int)(a[1].CastToNumber() ?? 0), a[2].CastToString()); return DynValue.Nil; });
            s.Globals["GetEntryCount"] = DynValue.NewCallback((c, a) => DynValue.NewNumber(QuestLog.GetQuestEntryCount(a[0].CastToString())));
            s.Globals["ShowAlert"] = DynValue.NewCallback((c, a) => { DialogueManager.ShowAlert(a[0].CastToString()); return DynValue.Nil; });
        }

        internal static Table GetTable(string tableName)
        {
            if (DialogueManager.hasInstance) { var _ = DialogueManager.instance.masterDatabase; }
            return Lua.environment.Globals.Get(tableName).Table;
        }

        internal static Table GetRecord(string tableName, string element, bool create)
        {
            var t = GetTable(tableName);
            var key = StringToTableIndex(element);
            var v = t.Get(key);
            if (v.Type == DataType.Table) return v.Table;
            if (!create) return null;
            var rec = new Table(Lua.environment);
            t.Set(key, DynValue.NewTable(rec));
            return rec;
        }

        static Lua.Result GetField(string tableName, string element, string field)
        {
            var rec = GetRecord(tableName, element, false);
            return rec == null ? Lua.noResult : new Lua.Result(rec.Get(StringToTableIndex(field)));
        }

        static void SetField(string tableName, string element, string field, object value)
            => GetRecord(tableName, element, true).Set(StringToTableIndex(field), Lua.ToLua(value));

        public static Lua.Result GetVariable(string variable) => new Lua.Result(GetTable("Variable").Get(StringToTableIndex(variable)));
        public static void SetVariable(string variable, object value) => GetTable("Variable").Set(StringToTableIndex(variable), Lua.ToLua(value));

        public static Lua.Result GetActorField(string actor, string field) => GetField("Actor", actor, field);
        public static Lua.Result GetQuestField(string quest, string field) => GetField("Item", quest, field);
        public static void SetQuestField(string quest, string field, object value) => SetField("Item", quest, field, value);

        public static Lua.Result GetLocalizedQuestField(string quest, string field)
        {
            var lang = Localization.language;
            if (!string.IsNullOrEmpty(lang))
            {
                var r = GetQuestField(quest, field + " " + lang);
                if (!r.isNil && r.asString != string.Empty) return r;
            }
            return GetQuestField(quest, field);
        }

        internal static object FieldValue(Field f)
        {
            switch (f.type)
            {
                case FieldType.Number: case FieldType.Actor: case FieldType.Item: case FieldType.Location:
                    return double.TryParse(f.value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0.0;
                case FieldType.Boolean: return string.Equals(f.value, "true", StringComparison.OrdinalIgnoreCase);
                default: return f.value ?? string.Empty;
            }
        }

        internal static void AddAssets(string tableName, IEnumerable<Asset> assets)
        {
            foreach (var a in assets)
            {
                var rec = GetRecord(tableName, a.Name, true);
                foreach (var f in a.fields) rec.Set(StringToTableIndex(f.title), Lua.ToLua(FieldValue(f)));
            }
        }

        internal static void AddDatabase(DialogueDatabase db)
        {
            if (db == null) return;
            AddAssets("Actor", db.actors.Cast<Asset>());
            AddAssets("Item", db.items.Cast<Asset>());
            AddAssets("Location", db.locations.Cast<Asset>());
            var vars = GetTable("Variable");
            foreach (var v in db.variables)
            {
                var f = Field.Lookup(v.fields, "Initial Value");
                vars.Set(StringToTableIndex(v.Name), Lua.ToLua(f == null ? (object)string.Empty : FieldValue(f)));
            }
        }

        internal static void Reset()
        {
            DialogueLua.InitTables(Lua.environment);
        }

        internal static string SerializeTables()
        {
            var root = new Dictionary<string, Dictionary<string, object>>();
            foreach (var name in new[] { "Variable", "Actor", "Item", "Location" })
            {
                var d = new Dictionary<string, object>();
                foreach (var p in GetTable(name).Pairs)
                {
                    if (p.Value.Type == DataType.Table)
                        d[p.Key.CastToString()] = p.Value.Table.Pairs.Where(q => q.Value.Type != DataType.Function)
                            .ToDictionary(q => q.Key.CastToString(), q => q.Value.ToObject());
                    else if (p.Value.Type != DataType.Function) d[p.Key.CastToString()] = p.Value.ToObject();
                }
                root[name] = d;
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(root);
        }

        internal static void DeserializeTables(string json)
        {
            if (string.IsNullOrEmpty(json)) return;
            var root = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Newtonsoft.Json.Linq.JToken>>>(json);
            foreach (var kv in root)
            {
                var t = GetTable(kv.Key);
                if (t == null) continue;
                foreach (var e in kv.Value)
                {
                    if (e.Value is Newtonsoft.Json.Linq.JObject o)
                    {
                        var rec = GetRecord(kv.Key, e.Key, true);
                        foreach (var p in o) rec.Set(p.Key, JsonToLua(p.Value));
                    }
                    else t.Set(e.Key, JsonToLua(e.Value));
                }
            }
        }

        static DynValue JsonToLua(Newtonsoft.Json.Linq.JToken tok)
        {
            switch (tok.Type)
            {
                case Newtonsoft.Json.Linq.JTokenType.Boolean: return DynValue.NewBoolean((bool)tok);
                case Newtonsoft.Json.Linq.JTokenType.Integer: case Newtonsoft.Json.Linq.JTokenType.Float: return DynValue.NewNumber((double)tok);
                case Newtonsoft.Json.Linq.JTokenType.Null: return DynValue.Nil;
                default: return DynValue.NewString((string)tok);
            }
        }
    }

    [Flags]
    public enum QuestState { Unassigned = 1, Active = 2, Success = 4, Failure = 8, Abandoned = 16, Grantable = 32, ReturnToNPC = 64 }

    public static class QuestLog
    {
        public static string StateToString(QuestState state)
        {
            switch (state)
            {
                case QuestState.Active: return "active";
                case QuestState.Success: return "success";
                case QuestState.Failure: return "failure";
                case QuestState.Abandoned: return "abandoned";
                case QuestState.Grantable: return "grantable";
                case QuestState.ReturnToNPC: return "returnToNPC";
                default: return "unassigned";
            }
        }

        public static QuestState StringToState(string s)
        {
            switch ((s ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "active": return QuestState.Active;
                case "success": case "done": return QuestState.Success;
                case "failure": return QuestState.Failure;
                case "abandoned": return QuestState.Abandoned;
                case "grantable": return QuestState.Grantable;
                case "returntonpc": return QuestState.ReturnToNPC;
                default: return QuestState.Unassigned;
            }
        }

        public static string CurrentQuestState(string questName) => DialogueLua.GetQuestField(questName, "State").asString;
        public static QuestState GetQuestState(string questName) => StringToState(CurrentQuestState(questName));
        public static void SetQuestState(string questName, QuestState state) => SetQuestState(questName, StateToString(state));
        public static void SetQuestState(string questName, string state)
        {
            DialogueLua.SetQuestField(questName, "State", state);
            if (DialogueManager.hasInstance) DialogueManager.instance.gameObject.BroadcastMessage("OnQuestStateChange", questName, SendMessageOptions.DontRequireReceiver);
        }

        public static QuestState GetQuestEntryState(string questName, int entryNumber)
            => StringToState(DialogueLua.GetQuestField(questName, "Entry " + entryNumber + " State").asString);
        public static void SetQuestEntryState(string questName, int entryNumber, QuestState state) => SetQuestEntryState(questName, entryNumber, StateToString(state));
        public static void SetQuestEntryState(string questName, int entryNumber, string state)
        {
            DialogueLua.SetQuestField(questName, "Entry " + entryNumber + " State", state);
            if (DialogueManager.hasInstance) DialogueManager.instance.gameObject.BroadcastMessage("OnQuestStateChange", questName, SendMessageOptions.DontRequireReceiver);
        }

        public static int GetQuestEntryCount(string questName) => DialogueLua.GetQuestField(questName, "Entry Count").asInt;
        public static string GetQuestEntry(string questName, int entryNumber)
        {
            var state = GetQuestEntryState(questName, entryNumber);
            var text = state == QuestState.Success ? DialogueLua.GetLocalizedQuestField(questName, "Entry " + entryNumber + " Success").asString
                : state == QuestState.Failure ? DialogueLua.GetLocalizedQuestField(questName, "Entry " + entryNumber + " Failure").asString : string.Empty;
            return string.IsNullOrEmpty(text) ? DialogueLua.GetLocalizedQuestField(questName, "Entry " + entryNumber).asString : text;
        }

        public static string GetQuestTitle(string questName)
        {
            var title = DialogueLua.GetLocalizedQuestField(questName, "Display Name").asString;
            if (string.IsNullOrEmpty(title)) title = DialogueLua.GetLocalizedQuestField(questName, "Name").asString;
            return string.IsNullOrEmpty(title) ? questName : title;
        }

        public static string GetQuestDescription(string questName)
        {
            var state = GetQuestState(questName);
            var text = state == QuestState.Success ? DialogueLua.GetLocalizedQuestField(questName, "Success Description").asString
                : state == QuestState.Failure ? DialogueLua.GetLocalizedQuestField(questName, "Failure Description").asString : string.Empty;
            return string.IsNullOrEmpty(text) ? DialogueLua.GetLocalizedQuestField(questName, "Description").asString : text;
        }

        public static bool IsQuestTrackingAvailable(string questName) => DialogueLua.GetQuestField(questName, "Trackable").asBool;

        public static string[] GetAllQuests(QuestState flags)
        {
            var list = new List<string>();
            foreach (var p in DialogueLua.GetTable("Item").Pairs)
            {
                if (p.Value.Type != DataType.Table) continue;
                var rec = p.Value.Table;
                var isItem = rec.Get("Is_Item");
                if (isItem.Type == DataType.Boolean && isItem.Boolean) continue;
                var name = rec.Get("Name");
                var questName = name.Type == DataType.String ? name.String : p.Key.CastToString();
                if ((StringToState(rec.Get("State").CastToString()) & flags) != 0) list.Add(questName);
            }
            list.Sort(StringComparer.Ordinal);
            return list.ToArray();
        }
    }

    public static class Localization
    {
        public static string language = string.Empty;
    }
}
