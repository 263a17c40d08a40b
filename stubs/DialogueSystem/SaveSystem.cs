// Stand-in for the Pixel Crushers Save System (PixelCrushers: SaveSystem, Saver, SavedGameData, SavedGameDataStorer,
// StandardSceneTransitionManager): working replacement, slots and settings are JSON files under persistentDataPath/saves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace PixelCrushers
{
    [Serializable]
    public class SavedGameData
    {
        [Serializable]
        public class SaveRecord
        {
            public string key;
            public int sceneIndex;
            public string data;
        }

        public string sceneName = string.Empty;
        public List<SaveRecord> records = new List<SaveRecord>();

        public string GetData(string key) => records.FirstOrDefault(r => r.key == key)?.data;
        public void SetData(string key, string data) => SetData(key, -1, data);
        public void SetData(string key, int sceneIndex, string data)
        {
            var r = records.FirstOrDefault(x => x.key == key);
            if (r == null) records.Add(r = new SaveRecord { key = key });
            r.sceneIndex = sceneIndex;
            r.data = data;
        }
    }

    /// <summary>
    /// This base class is concrete in this stub: it writes each slot and the settings as text files
    /// in a saves folder under persistentDataPath, and creates that folder before each write. In
    /// the library, SavedGameDataStorer is abstract, and subclasses choose where the data goes.
    /// </summary>
    public class SavedGameDataStorer : MonoBehaviour
    {
        public static string SavesFolder => Path.Combine(Application.persistentDataPath, "saves");
        public virtual string GetSaveGameFilename(int slotNumber) => Path.Combine(SavesFolder, "save" + slotNumber + ".dat");
        public virtual string settingsFilename => Path.Combine(SavesFolder, "settings.dat");

        public virtual bool HasDataInSlot(int slotNumber) => File.Exists(GetSaveGameFilename(slotNumber));

        public virtual void StoreSavedGameData(int slotNumber, SavedGameData savedGameData)
        {
            Directory.CreateDirectory(SavesFolder);
            File.WriteAllText(GetSaveGameFilename(slotNumber), SaveSystem.Serialize(savedGameData));
        }

        public virtual SavedGameData RetrieveSavedGameData(int slotNumber)
        {
            var file = GetSaveGameFilename(slotNumber);
            if (!File.Exists(file)) return new SavedGameData();
            return SaveSystem.Deserialize<SavedGameData>(File.ReadAllText(file)) ?? new SavedGameData();
        }

        public virtual void DeleteSavedGameData(int slotNumber)
        {
            var file = GetSaveGameFilename(slotNumber);
            if (File.Exists(file)) File.Delete(file);
        }

        public virtual void StoreSettings(string json)
        {
            Directory.CreateDirectory(SavesFolder);
            File.WriteAllText(settingsFilename, json ?? string.Empty);
        }

        public virtual string RetrieveSettingsData() => File.Exists(settingsFilename) ? File.ReadAllText(settingsFilename) : string.Empty;
    }

    public abstract class Saver : MonoBehaviour
    {
        [SerializeField] private string m_key;

        public virtual string key
        {
            get => string.IsNullOrEmpty(m_key) ? name : m_key;
            set => m_key = value;
        }

        public virtual void OnEnable() => SaveSystem.RegisterSaver(this);
        public virtual void OnDisable() => SaveSystem.UnregisterSaver(this);

        public abstract string RecordData();
        public abstract void ApplyData(string s);
        public virtual void OnBeforeSceneChange() { }
        public virtual void OnRestartGame() { }
    }

    public class StandardSceneTransitionManager : MonoBehaviour
    {
        [Serializable]
        public class TransitionInfo
        {
            public float minTransitionDuration;
            public UnityEvent onTransitionStart = new UnityEvent();
            public UnityEvent onTransitionEnd = new UnityEvent();
        }

        public string loadingSceneName = string.Empty;
        public TransitionInfo leaveSceneTransition = new TransitionInfo();
        public TransitionInfo enterSceneTransition = new TransitionInfo();

        public virtual IEnumerator LeaveScene() => Play(leaveSceneTransition);
        public virtual IEnumerator EnterScene() => Play(enterSceneTransition);

        /// <summary>
        /// Only the two events and the optional real-time wait run here. The library's transition
        /// info can also name an animator and a trigger to play during the transition, and this
        /// stub has neither field nor step for them.
        /// </summary>
        IEnumerator Play(TransitionInfo t)
        {
            t.onTransitionStart?.Invoke();
            if (t.minTransitionDuration > 0) yield return new WaitForSecondsRealtime(t.minTransitionDuration);
            t.onTransitionEnd?.Invoke();
        }
    }

    public class SaveSystem : MonoBehaviour
    {
        public delegate void SceneLoadedDelegate(string sceneName, int sceneIndex);

        public bool saveCurrentScene;

        static SaveSystem s_instance;
        static readonly List<Saver> s_savers = new List<Saver>();
        static SavedGameData s_savedGameData = new SavedGameData();
        static SceneLoadedDelegate s_sceneLoaded;
        static bool s_hooked;

        static SaveSystem() { Engine.OnReset += () => { s_instance = null; s_savers.Clear(); s_savedGameData = new SavedGameData(); s_sceneLoaded = null; s_hooked = false; }; }

        public static event SceneLoadedDelegate sceneLoaded
        {
            add { Hook(); s_sceneLoaded += value; }
            remove { s_sceneLoaded -= value; }
        }

        public static SaveSystem instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<SaveSystem>();
                    if (s_instance == null)
                    {
                        var go = new GameObject("Save System");
                        DontDestroyOnLoad(go);
                        s_instance = go.AddComponent<SaveSystem>();
                    }
                }
                Hook();
                return s_instance;
            }
        }

        static void Hook()
        {
            if (s_hooked) return;
            s_hooked = true;
            SceneManager.sceneLoaded += (scene, mode) => s_sceneLoaded?.Invoke(scene.name, scene.buildIndex);
        }

        public static SavedGameDataStorer storer
        {
            get
            {
                var i = instance;
                var s = i.GetComponentInChildren<SavedGameDataStorer>();
                // When no storer is found, this stub adds the file-writing base class shown above.
                // The library instead adds its PlayerPrefs-based storer
                // (PlayerPrefsSavedGameDataStorer), so saves made through this stub land on disk,
                // not in PlayerPrefs.
                return s != null ? s : i.gameObject.AddComponent<SavedGameDataStorer>();
            }
        }

        public static StandardSceneTransitionManager sceneTransitionManager => instance.GetComponentInChildren<StandardSceneTransitionManager>();
        public static bool isLoadingScene { get; private set; }

        void Awake()
        {
            if (s_instance == null) s_instance = this;
        }

        public static void RegisterSaver(Saver saver) { if (saver != null && !s_savers.Contains(saver)) s_savers.Add(saver); }
        public static void UnregisterSaver(Saver saver) => s_savers.Remove(saver);

        /// <summary>
        /// This stub always calls JsonUtility directly. The library routes Serialize and
        /// Deserialize through a data serializer component on the save system and adds a JSON one
        /// when none is present, so a custom serializer component would be ignored here.
        /// </summary>
        public static string Serialize(object data) => data == null ? string.Empty : JsonUtility.ToJson(data);

        public static T Deserialize<T>(string s, T data = default)
        {
            if (string.IsNullOrEmpty(s)) return data;
            try
            {
                if (data != null && !(data is string)) { JsonUtility.FromJsonOverwrite(s, data); return data; }
                var result = JsonUtility.FromJson<T>(s);
                return result == null ? data : result;
            }
            catch (Exception)
            {
                return data;
            }
        }

        public static SavedGameData RecordSavedGameData()
        {
            var active = SceneManager.GetActiveScene();
            s_savedGameData.sceneName = active.name ?? string.Empty;
            foreach (var saver in s_savers.ToList())
            {
                if (saver == null) continue;
                try { s_savedGameData.SetData(saver.key, active.buildIndex, saver.RecordData()); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return s_savedGameData;
        }

        public static void ApplySavedGameData(SavedGameData savedGameData)
        {
            if (savedGameData != null) s_savedGameData = savedGameData;
            foreach (var saver in s_savers.ToList())
            {
                if (saver == null) continue;
                try { saver.ApplyData(s_savedGameData.GetData(saver.key)); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static void SaveToSlot(int slotNumber) => storer.StoreSavedGameData(slotNumber, RecordSavedGameData());
        public static bool HasSavedGameInSlot(int slotNumber) => storer.HasDataInSlot(slotNumber);
        public static void DeleteSavedGameInSlot(int slotNumber) => storer.DeleteSavedGameData(slotNumber);

        public static void LoadFromSlot(int slotNumber)
        {
            if (!HasSavedGameInSlot(slotNumber)) { Debug.LogWarning("Save System: no saved game in slot " + slotNumber); return; }
            LoadGame(storer.RetrieveSavedGameData(slotNumber));
        }

        public static void LoadGame(SavedGameData savedGameData)
        {
            if (savedGameData == null) return;
            var sceneName = savedGameData.sceneName;
            if (instance.saveCurrentScene && !string.IsNullOrEmpty(sceneName) && sceneName != SceneManager.GetActiveScene().name)
                instance.StartCoroutine(LoadSceneRoutine(sceneName, null, savedGameData));
            else ApplySavedGameData(savedGameData);
        }

        public static void ResetGameState()
        {
            s_savedGameData = new SavedGameData();
            foreach (var saver in s_savers.ToList())
            {
                if (saver == null) continue;
                try { saver.OnRestartGame(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static void BeforeSceneChange()
        {
            foreach (var saver in s_savers.ToList())
                if (saver != null) saver.OnBeforeSceneChange();
        }

        public static void LoadScene(string sceneNameAndSpawnpoint)
        {
            if (string.IsNullOrEmpty(sceneNameAndSpawnpoint)) return;
            var parts = sceneNameAndSpawnpoint.Split('@');
            var spawn = parts.Length > 1 ? parts[1].Trim() : null;
            instance.StartCoroutine(LoadSceneRoutine(parts[0].Trim(), spawn, RecordSavedGameData()));
        }

        static IEnumerator LoadSceneRoutine(string sceneName, string spawnpoint, SavedGameData data)
        {
            isLoadingScene = true;
            var transition = sceneTransitionManager;
            if (transition != null) yield return transition.LeaveScene();
            BeforeSceneChange();
            if (transition != null && !string.IsNullOrEmpty(transition.loadingSceneName))
                yield return SceneManager.LoadSceneAsync(transition.loadingSceneName);
            yield return SceneManager.LoadSceneAsync(sceneName);
            yield return null;
            if (!string.IsNullOrEmpty(spawnpoint))
            {
                var spawn = GameObject.Find(spawnpoint);
                var player = GameObject.FindWithTag("Player");
                if (spawn == null) Debug.LogWarning("Save System: can't find spawnpoint '" + spawnpoint + "' in " + sceneName);
                else if (player != null) player.transform.position = spawn.transform.position;
            }
            ApplySavedGameData(data);
            isLoadingScene = false;
            if (transition != null) yield return transition.EnterScene();
        }
    }

    [Serializable]
    public class TextTableField
    {
        public string fieldName;
        public Dictionary<int, string> texts = new Dictionary<int, string>();
        public TextTableField() { }
        public TextTableField(string fieldName) { this.fieldName = fieldName; }
        public bool HasTextForLanguage(int languageID) => texts.TryGetValue(languageID, out var t) && !string.IsNullOrEmpty(t);
        public void SetTextForLanguage(int languageID, string text) => texts[languageID] = text;
        public string GetTextForLanguage(int languageID)
            => HasTextForLanguage(languageID) ? texts[languageID] : texts.TryGetValue(0, out var d) ? d ?? string.Empty : string.Empty;
    }

    public class TextTable : ScriptableObject
    {
        public Dictionary<string, TextTableField> fields = new Dictionary<string, TextTableField>();

        public TextTableField GetField(string fieldName) => fieldName != null && fields.TryGetValue(fieldName, out var f) ? f : null;
        public TextTableField AddField(string fieldName)
        {
            if (!fields.TryGetValue(fieldName, out var f)) fields[fieldName] = f = new TextTableField(fieldName);
            return f;
        }
        public void SetFieldTextForLanguage(string fieldName, int languageID, string text) => AddField(fieldName).SetTextForLanguage(languageID, text);
    }

    public class UIButtonKeyTrigger : MonoBehaviour
    {
        public KeyCode key = KeyCode.None;
        public string buttonName = string.Empty;

        protected virtual void Update()
        {
            if ((key != KeyCode.None && Input.GetKeyDown(key)) || (!string.IsNullOrEmpty(buttonName) && Input.GetButtonDown(buttonName)))
                GetComponent<UnityEngine.UI.Button>()?.onClick.Invoke();
        }
    }
}

namespace PixelCrushers.Wrappers
{
    public class UIButtonKeyTrigger : PixelCrushers.UIButtonKeyTrigger { }
}
