using UnityEngine;

/// <summary>
/// A pooled escape pod. PassengerCount and CityOriginID stay empty until the pod leaves a city.
/// </summary>
public class EscapePod
{
    public GameObject PodClone;
    public int? PassengerCount;
    public int? CityOriginID;

    public EscapePod(GameObject podClone)
    {
        PodClone = podClone;
    }

    public void Destroy()
    {
        Object.Destroy(PodClone);
        PodClone = null;
    }
}
