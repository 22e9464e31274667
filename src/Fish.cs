using UnityEngine;

/// <summary>
/// A passenger; remembers the stop it was picked up at so it is only dropped at another one.
/// </summary>
public class Fish : MonoBehaviour
{
    public BusStop pickUp;
}
