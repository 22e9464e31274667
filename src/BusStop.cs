/*
 * Marks a stop that holds at most one waiting fish: SpawnFish creates the fish prefab at the stop,
 * links the fish back through pickUp, and sets isFish so further calls return false until that
 * flag is cleared.
 */
using UnityEngine;

[System.Serializable]
public class BusStop : MonoBehaviour
{
    public GameObject fishPrefab;
    public Transform position;
    public bool isFish;

    void Start()
    {
        position = GetComponent<Transform>();
    }

    void Update()
    {
        
    }

    public bool SpawnFish()
    {
        if (!isFish)
        {
            GameObject go = Instantiate(fishPrefab, transform);
            go.GetComponent<Fish>().pickUp = this;
            go.GetComponent<Transform>().position = position.position;
            isFish = true;
            return true;
        }
        return false;
    }

}
