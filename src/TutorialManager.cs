using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    public BusStop busStop;
    // Start is called before the first frame update
    void Start()
    {
        // Spawns once, when this object starts; busStop must be assigned.
        busStop.SpawnFish();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
