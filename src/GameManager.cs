/*
 * Keeps a single persistent GameManager reachable through Instance, holding the global parameter
 * asset and the entity prefab lookup; a later duplicate destroys its own GameObject immediately in
 * Awake.
 */
using UnityEngine;



public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public GlobalParameter globalParameter;
    public EntityTypeDictionary entityPrefabs = new EntityTypeDictionary();
    private void Awake()
    {
       
        if (Instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }


    

}
