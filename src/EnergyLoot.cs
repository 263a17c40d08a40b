/*
 * Drops energy through the neighborhood manager's spawner, one unit per frame, then destroys
 * itself a second later. The drop starts on enable or through SpawnEnergyManual.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnergyLoot : MonoBehaviour
{

    public int EnergyToDrop = 10;
    public GameObject FXSpawn;
    public bool spawnOnEnable = true;


    public void OnEnable()
    {

        if (spawnOnEnable)
        {
            StartCoroutine(SpawnEnergy());
        }

    }

    public void SpawnEnergyManual()
    {
        bool wasActive = gameObject.activeInHierarchy;
        transform.parent = null;
        gameObject.SetActive(true);
        // If the object was inactive and spawnOnEnable is set, SetActive above already ran
        // OnEnable and started the drop, so starting it here as well would drop twice.
        if (wasActive || !spawnOnEnable)
        {
            StartCoroutine(SpawnEnergy());
        }
    }


    private IEnumerator SpawnEnergy()
    {
        if (FXSpawn != null)
        {
            Destroy(GameObject.Instantiate(FXSpawn, this.transform.position, Quaternion.identity), 3);
        }



        for (int i = 0; i < EnergyToDrop; i++)
        {
            Vector3 dir = UnityEngine.Random.insideUnitSphere;
            // Flipping y keeps each direction in the upper half.
            dir.y = Mathf.Abs(dir.y);
            
            PlayerGlobalData.Instance._neighborhoodManager.EnergySpawner.SpawnEnergy(1,transform, dir);
            yield return null;
        }

        DelayedDestroy();
    }

    private void DelayedDestroy()
    {
        Destroy(this.gameObject, 1);
    }
}
