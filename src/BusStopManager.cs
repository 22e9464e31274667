using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drops the bus's passengers at stops other than their own for points, and boards the fish waiting
/// at the stop.
/// </summary>
public class BusStopManager : MonoBehaviour
{
    public static BusStopManager Instance;

    [SerializeField] private List<BusStop> busStops = new List<BusStop>();
    [SerializeField] private int pointsPerDelivery = 10;

    private void Awake()
    {
        Instance = this;
    }

    public void BusStopEntered(Collider2D collider, Bus bus)
    {
        BusStop busStop = collider.GetComponent<BusStop>();

        foreach (Fish fish in bus.passengerQueue.ToArray())
        {
            if (fish.pickUp == busStop)
                continue;
            bus.RemovePassenger(fish);
            Destroy(fish.gameObject);
            GameController.instance.TotalScoreForRun += pointsPerDelivery;
            SpawnAtFreeStop();
        }

        if (busStop.isFish)
        {
            Fish waiting = busStop.GetComponentInChildren<Fish>();
            waiting.transform.parent = null;
            bus.passengerQueue.Enqueue(waiting);
            busStop.isFish = false;
        }
    }

    private void SpawnAtFreeStop()
    {
        // SpawnFish returns false while a stop is taken, so the next stop round is tried.
        int start = Random.Range(0, busStops.Count);
        for (int i = 0; i < busStops.Count; i++)
        {
            if (busStops[(start + i) % busStops.Count].SpawnFish())
                return;
        }
    }
}
