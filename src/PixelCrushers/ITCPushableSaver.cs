/*
 * Saves an InteractablePushable's lock state, shock flag and current waypoint, and restores them
 * through a coroutine that waits five frame ends before writing them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers
{
    public class ITCPushableSaver : Saver
    {
        public InteractablePushable pushable;

        [Serializable]
        public class PushableData
        {
            public bool locked;
            public bool canShock;
            public int currentWaypoint;
        }

        public override string RecordData()
        {
            // The waypoint is whatever SaveCurrentWaypoint returns, and it is passed back
            // unchanged to RestoreWaypoint.
            var data = new PushableData
            {
                locked = pushable.Locked, 
                canShock = pushable._canShock,
                currentWaypoint = pushable.SaveCurrentWaypoint()
            };
            return SaveSystem.Serialize(data);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<PushableData>(s, null);
            if (data == null) return;
            //wait for 5 frames before restoring, so the switch and other objects can wake up and Awake and OnEnabled
            //other systems needs to be started
            StartCoroutine(RestorePushable(data));
        }

        public IEnumerator RestorePushable(PushableData data)
        {
            for (int i = 0; i < 5; i++) yield return new WaitForEndOfFrame();
            // Locked is set before the waypoint is restored. _canShock takes the inverse of the
            // saved locked flag, so an unlocked pushable comes back shockable.
            pushable.Locked = data.locked;
            pushable._canShock = !data.locked;
            pushable.RestoreWaypoint(data.currentWaypoint);
        }
    }
}
