// Stand-in for the Dialogue System's database model (PixelCrushers.DialogueSystem: DialogueDatabase, Actor, Item,
// Variable, Conversation, DialogueEntry, Link, Field): plain data that tests build as the asset would hold it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public enum FieldType { Text, Number, Boolean, Files, Localization, Actor, Item, Location, Multiline }
    public enum DatabaseResetOptions { RevertToDefault, KeepAllLoaded }

    [Serializable]
    public class Field
    {
        public string title;
        public string value;
        public FieldType type;
        public Field() { }
        public Field(string title, string value, FieldType type = FieldType.Text) { this.title = title; this.value = value; this.type = type; }

        public static Field Lookup(List<Field> fields, string title) => fields?.FirstOrDefault(f => f.title == title);
        public static string LookupValue(List<Field> fields, string title) => Lookup(fields, title)?.value;
        public static int LookupInt(List<Field> fields, string title) => int.TryParse(LookupValue(fields, title), out var i) ? i : 0;
        public static bool LookupBool(List<Field> fields, string title) => string.Equals(LookupValue(fields, title), "true", StringComparison.OrdinalIgnoreCase);
        public static void SetValue(List<Field> fields, string title, string value, FieldType type = FieldType.Text)
        {
            var f = Lookup(fields, title);
            if (f == null) fields.Add(new Field(title, value, type)); else f.value = value;
        }
    }

    [Serializable]
    public class Asset
    {
        public int id;
        public List<Field> fields = new List<Field>();
        public string Name { get => Field.LookupValue(fields, "Name") ?? string.Empty; set => Field.SetValue(fields, "Name", value); }
        public string LookupValue(string title) => Field.LookupValue(fields, title);
        public int LookupInt(string title) => Field.LookupInt(fields, title);
        public bool LookupBool(string title) => Field.LookupBool(fields, title);
    }

    [Serializable]
    public class Actor : Asset
    {
        public bool IsPlayer { get => LookupBool("IsPlayer"); set => Field.SetValue(fields, "IsPlayer", value ? "True" : "False", FieldType.Boolean); }
    }

    [Serializable] public class Item : Asset { }

    [Serializable] public class Location : Asset { }

    [Serializable]
    public class Variable : Asset
    {
        public FieldType Type => Field.Lookup(fields, "Initial Value")?.type ?? FieldType.Text;
        public string InitialValue { get => LookupValue("Initial Value"); set => Field.SetValue(fields, "Initial Value", value, Type); }
    }

    [Serializable]
    public class Link
    {
        public int originConversationID, originDialogueID, destinationConversationID, destinationDialogueID;
        public Link() { }
        public Link(int originConversationID, int originDialogueID, int destinationConversationID, int destinationDialogueID)
        {
            this.originConversationID = originConversationID; this.originDialogueID = originDialogueID;
            this.destinationConversationID = destinationConversationID; this.destinationDialogueID = destinationDialogueID;
        }
    }

    [Serializable]
    public class DialogueEntry
    {
        public int id;
        public int conversationID;
        public bool isGroup;
        public List<Field> fields = new List<Field>();
        public List<Link> outgoingLinks = new List<Link>();
        public string conditionsString = string.Empty;
        public string userScript = string.Empty;

        string Get(string t) => Field.LookupValue(fields, t) ?? string.Empty;
        string Localized(string t)
        {
            var lang = Localization.language;
            if (string.IsNullOrEmpty(lang)) return Get(t);
            var v = Field.LookupValue(fields, t == "Dialogue Text" ? lang : t + " " + lang);
            return string.IsNullOrEmpty(v) ? Get(t) : v;
        }
        public int ActorID { get => Field.LookupInt(fields, "Actor"); set => Field.SetValue(fields, "Actor", value.ToString(), FieldType.Actor); }
        public int ConversantID { get => Field.LookupInt(fields, "Conversant"); set => Field.SetValue(fields, "Conversant", value.ToString(), FieldType.Actor); }
        public string DialogueText { get => Get("Dialogue Text"); set => Field.SetValue(fields, "Dialogue Text", value); }
        public string Sequence { get => Get("Sequence"); set => Field.SetValue(fields, "Sequence", value); }
        public string currentDialogueText => Localized("Dialogue Text");
        public string currentMenuText => Localized("Menu Text");
        public string currentSequence => Localized("Sequence");
    }

    [Serializable]
    public class Conversation : Asset
    {
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();
        public string Title { get => LookupValue("Title") ?? string.Empty; set => Field.SetValue(fields, "Title", value); }
        public int ActorID { get => LookupInt("Actor"); set => Field.SetValue(fields, "Actor", value.ToString(), FieldType.Actor); }
        public int ConversantID { get => LookupInt("Conversant"); set => Field.SetValue(fields, "Conversant", value.ToString(), FieldType.Actor); }
        public DialogueEntry GetDialogueEntry(int dialogueEntryID) => dialogueEntries.FirstOrDefault(e => e.id == dialogueEntryID);
        public DialogueEntry GetFirstDialogueEntry() => dialogueEntries.FirstOrDefault(e => e.id == 0) ?? dialogueEntries.FirstOrDefault();
    }

    public class DialogueDatabase : ScriptableObject
    {
        public List<Actor> actors = new List<Actor>();
        public List<Item> items = new List<Item>();
        public List<Location> locations = new List<Location>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();

        public Actor GetActor(int id) => actors.FirstOrDefault(a => a.id == id);
        public Item GetItem(int id) => items.FirstOrDefault(a => a.id == id);
        public Variable GetVariable(string variableName) => variables.FirstOrDefault(v => v.Name == variableName);
        public Conversation GetConversation(int conversationID) => conversations.FirstOrDefault(c => c.id == conversationID);
        public Conversation GetConversation(string conversationTitle) => conversations.FirstOrDefault(c => c.Title == conversationTitle);
        public DialogueEntry GetDialogueEntry(int conversationID, int dialogueEntryID) => GetConversation(conversationID)?.GetDialogueEntry(dialogueEntryID);
        public DialogueEntry GetDialogueEntry(Link link) => link == null ? null : GetDialogueEntry(link.destinationConversationID, link.destinationDialogueID);

        public void Add(DialogueDatabase db)
        {
            if (db == null) return;
            actors.AddRange(db.actors.Where(a => GetActor(a.id) == null));
            items.AddRange(db.items.Where(a => GetItem(a.id) == null));
            locations.AddRange(db.locations);
            variables.AddRange(db.variables.Where(v => GetVariable(v.Name) == null));
            conversations.AddRange(db.conversations.Where(c => GetConversation(c.id) == null));
        }
    }
}
