/*
 * Persists whether an EletrickProjectileBridge is done, under a key built from its town and
 * GameObject name. Restoring runs in a coroutine, so the bridge gets the saved flag a few frames
 * after ApplyData returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers
{
    public class ITCBridgeSaver : Saver
    {
        public TownZone town;

        public EletrickProjectileBridge _bridge;

        [Serializable]
        public class ITCBridgeData
        {
            public bool done;
        }

        /// <summary>
        /// Odin Inspector shows this as an editor button. The key becomes town's string form, an
        /// underscore, then the object name; a town printing as North on an object named Bridge
        /// gives North_Bridge. The bridge is taken from this same GameObject.
        /// </summary>
        [Sirenix.OdinInspector.Button("Set Name Name")]
        public void GenerateName()
        {
            this.key = string.Format("{0}_{1}", town.ToString(), gameObject.name);
            _bridge = GetComponent<EletrickProjectileBridge>();
        }

        public override string RecordData()
        {
            var data = new ITCBridgeData
            {
                done = _bridge.done,
            };
            return SaveSystem.Serialize(data);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<ITCBridgeData>(s, null);
            if (data == null) return;
            //wait for 4 frames before restoring, so the switch and other objects can wake up and Awake and OnEnabled
            //other systems needs to be started
            StartCoroutine(RestoreITCSwitch(data));
        }

        public IEnumerator RestoreITCSwitch(ITCBridgeData data)
        {
            for (int i = 0; i < 4; i++) yield return new WaitForEndOfFrame();
            _bridge.RestoreSave(data.done);
        }
    }
}
