using System;
using UnityEngine;

namespace PixelCrushers
{
    /// <summary>
    /// Sits on an object that stays active (the spirit's parent): a hidden or completed spirit turns
    /// its own object off, and a disabled saver is neither recorded nor restored.
    /// </summary>
    public class SpiritFragmentSaver : Saver
    {
        public TownZone town;
        public SpiritFragment _fragment;

        [Serializable]
        public class SpiritFragmentData
        {
            public int state;
            public bool alreadyTalked;
            public bool isComplete;
        }

        [Sirenix.OdinInspector.Button("Set Name Name")]
        public void GenerateName()
        {
            _fragment = GetComponentInChildren<SpiritFragment>(true);
            // The key is "<town>_<spirit name>", like the switch savers.
            this.key = string.Format("{0}_{1}", town.ToString(), _fragment.gameObject.name);
        }

        public override string RecordData()
        {
            var data = new SpiritFragmentData
            {
                state = (int)_fragment._spiritState,
                alreadyTalked = _fragment.alreadyTalkedOnce,
                isComplete = _fragment.spiritIsComplete,
            };
            return SaveSystem.Serialize(data);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<SpiritFragmentData>(s, null);
            if (data == null) return;
            _fragment.RestoreKibblinStateFromSave(data.state, data.alreadyTalked, data.isComplete);
        }
    }
}
