/*
 * Preloads a pool of energy pickups on Awake and spawns them at a given transform. Each pickup
 * gets this spawner's collect distance and an impulse between Force.x and Force.y. One overload
 * aims roughly at the player with random spread and lift; the other uses a fixed direction.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class EnergyCollectibleSpawner : MonoBehaviour
{
   public GameObject EnergyPrefab;
    public Vector2 Force = new Vector2(1f,3f);
    public float collectDistance = 0.4f;
    [SerializeField]
    private int poolSize=5;

    private Transform Player => PlayerGlobalData.Instance.PLAYER.transform;

    public void Awake()
    {
        
        SimplePool.Preload(EnergyPrefab,poolSize);
    }



  [Button("Spawn Energy")]
  public void Test()
  {
      SpawnEnergy(1,this.transform);
  }

  public void SpawnEnergy(int number, Transform spawner)
  {
      for (int i = 0; i < number; i++)
      {
          var energy = SimplePool.Spawn(EnergyPrefab.gameObject, spawner.position, Quaternion.identity).GetComponent<EnergyCollectible>();
          energy.collectDist = this.collectDistance;
          Vector3 randomSphereDir = UnityEngine.Random.insideUnitSphere;
          
          Vector3 playerDir = (Player.position-spawner.position).normalized;
          // The blend weight is a random value clamped to at most 0.5, so the random direction
          // never outweighs the player direction. A roll of 0.8 becomes 0.5, an even mix.
          playerDir = Vector3.Lerp(playerDir,randomSphereDir,Mathf.Clamp(UnityEngine.Random.value,0,0.5f));
          // Adding 0.5 to 0.75 upward before normalizing tilts every launch up.
          playerDir +=Vector3.up*UnityEngine.Random.Range(0.5f,0.75f);
          playerDir= playerDir.normalized;
          energy.OnSpawn(playerDir.normalized, UnityEngine.Random.Range(Force.x, Force.y));
          
      }
  }
    public void SpawnEnergy(int number, Transform spawner,Vector3 overrideDir)
  {
      for (int i = 0; i < number; i++)
      {
          var energy = SimplePool.Spawn(EnergyPrefab.gameObject, spawner.position, Quaternion.identity).GetComponent<EnergyCollectible>();
          energy.collectDist = this.collectDistance;
        
          energy.OnSpawn( overrideDir.normalized, UnityEngine.Random.Range(Force.x, Force.y));
      }
  }
}
