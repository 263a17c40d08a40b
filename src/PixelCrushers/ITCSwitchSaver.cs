/*
 * Stores an EletrickProjectileSwitch's isON flag under a town-and-name key and applies it through
 * RestoreState at once, without the frame delay that the bridge and pushable savers use.
 */
using System;
using UnityEngine;

namespace PixelCrushers
{
    public class ITCSwitchSaver : Saver
    {
        public TownZone town;
        public EletrickProjectileSwitch _switch;

        [Serializable]
        public class ITCSwitchData
        {
            public bool state;
        }

        [Sirenix.OdinInspector.Button("Set Name Name")]
        public void GenerateName()
        {
            // Same key scheme as the bridge saver: town string, underscore, GameObject name. The
            // switch is taken from this same GameObject.
            this.key = string.Format("{0}_{1}", town.ToString(), gameObject.name);
            _switch = GetComponent<EletrickProjectileSwitch>();
        }

        public override string RecordData()
        {
            var data = new ITCSwitchData
            {
                state = _switch.isON,
            };
            return SaveSystem.Serialize(data);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<ITCSwitchData>(s, null);
            if (data == null) return;
            _switch.RestoreState(data.state);
        }
    }
}
