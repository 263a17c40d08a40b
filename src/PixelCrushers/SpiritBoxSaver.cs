using System;
using System.Collections;
using UnityEngine;

namespace PixelCrushers
{
    public class SpiritBoxSaver : Saver
    {
        public TownZone town;
        public SpiritBox _box;

        [Serializable]
        public class SpiritBoxData
        {
            public bool isOn;
            public bool isComplete;
            public bool isFinished;
            // One KibblinSlotState per tracking slot, in the order of the tracking view.
            public int[] slotStates;
        }

        [Sirenix.OdinInspector.Button("Set Name Name")]
        public void GenerateName()
        {
            // The key is "<town>_<object name>", like the switch savers.
            this.key = string.Format("{0}_{1}", town.ToString(), gameObject.name);
            _box = GetComponent<SpiritBox>();
        }

        public override string RecordData()
        {
            var slots = _box.trackingView.kibblinSlots;
            var data = new SpiritBoxData
            {
                isOn = _box.isOn,
                isComplete = _box.isComplete,
                isFinished = _box.isFinished,
                slotStates = new int[slots.Length],
            };
            for (int i = 0; i < slots.Length; i++) data.slotStates[i] = (int)slots[i].currentState;
            return SaveSystem.Serialize(data);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<SpiritBoxData>(s, null);
            // With no saved entry, the box keeps its scene state.
            if (data == null) return;
            StartCoroutine(RestoreSpiritBox(data));
        }

        public IEnumerator RestoreSpiritBox(SpiritBoxData data)
        {
            // Like the bridge saver, waits four end-of-frame so the slots have run Start (which
            // sets them Off) and the spirits' savers have restored them: the box counts the
            // completed spirits for its pin notification.
            for (int i = 0; i < 4; i++) yield return new WaitForEndOfFrame();
            _box.RestoreFromSave(data.isOn, data.isComplete, data.isFinished, data.slotStates);
        }
    }
}
