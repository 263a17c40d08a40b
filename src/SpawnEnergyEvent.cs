/*
 * Drops a random amount of energy at a spawn point on each SpawnEnergy call until a hit limit is
 * reached. After that, further calls do nothing and the listed visuals are moved to another layer.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class SpawnEnergyEvent : MonoBehaviour
{
    [FoldoutGroup("Energy Drop")]
    private EnergyCollectibleSpawner energySpawner;

    [FoldoutGroup("Energy Drop"), SerializeField]
    private int MaxHits = 2;

    [FoldoutGroup("Energy Drop")]
    public bool overrideEnergyDirection = false;

    [FoldoutGroup("Energy Drop")]
    private int currentHits = 0;

    [FoldoutGroup("Energy Drop")]
    public Transform energySpawn;

    [FoldoutGroup("Energy Drop")]
    public bool dropEnergyOnHit = true;

    [FoldoutGroup("Energy Drop"), SerializeField]
    private int MinEnergy = 1;

    [FoldoutGroup("Energy Drop"), SerializeField]
    private int MaxEnergy = 3;

    [FoldoutGroup("EjectProps Anim")]
    public GameObject[] visuals;

    [FoldoutGroup("EjectProps Anim")]
    private string layer_Empty = "Default";

    [ReadOnly]
    public float lastEnergyTime = 0;

    public void SpawnEnergy()
    {
        if (dropEnergyOnHit)
        {
            // If WindChimes dont have acces to energy spawner, use the one in Neighborhood manager
            if (energySpawner == null)
            {
                // With no spawner on this component, the neighborhood manager's spawner is used
                // and kept in the field, so later calls skip this lookup.
                energySpawner = PlayerGlobalData.Instance._neighborhoodManager.EnergySpawner;
            }
            currentHits++;
            // The integer overload of Random.Range excludes its upper bound, so the defaults of 1
            // and 3 give either 1 or 2 energy.
            int EnergyValue = Random.Range(MinEnergy, MaxEnergy);

            // When overridden, the spawn point's forward vector is passed as the direction.
            // Otherwise the spawner's two-argument overload chooses it.
            if (overrideEnergyDirection)
            {
                energySpawner.SpawnEnergy(EnergyValue, energySpawn, energySpawn.forward);
            }
            else
            {
                energySpawner.SpawnEnergy(EnergyValue, energySpawn);
            } 
            // With the default MaxHits of 2, the second call drops the last energy and turns
            // dropEnergyOnHit off, so a third call returns without spawning.
            if (currentHits >= MaxHits)
            {
                dropEnergyOnHit = false;
                for (int i = 0; i < visuals.Length; i++)
                {
                    visuals[i].layer = LayerMask.NameToLayer(layer_Empty);
                }
            }
        }
    }
}
