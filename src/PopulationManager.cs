/*
 * Assigns starting populations to ground targets and tracks the people moved by escape pods.
 * CalculatePopulation sets each target's StartingPopulation and the planet total. PodLeaveCity
 * loads a pod and records its origin by instance ID, which PodEscapes and PodDestroyed use to
 * credit the outcome back to that target. CalcHumanCasualties adds pod deaths to those left in
 * destroyed targets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopulationManager {

    private PopulationType currentPopType = PopulationType.Medium;

    private const int minSiloCapacity = 20;
    private const int maxSiloCapacity = 500;
    private const int minCityCapacity = 5000;

    private const int minPodCapacity = 5;
    private const int maxPodCapacity = 500;
    
    // This is a guesstimation of how many people the player will have to "feel like" they are responsible for.
    public const double EarthUrbanPopulation = 1520000000;
    private double totalPlanetPopulation = 0;

    public double TotalPlanetPopulation {
        get {
            return totalPlanetPopulation;
        }        
    }

    public void CalculatePopulation(PopulationType popType, List<GroundTarget> SilosnTech, List<GroundTarget> Cities) {

        currentPopType = popType;
        // The total restarts at zero, so repeated calls do not add up.
        totalPlanetPopulation = 0;
        
        // Silos and Stations are usually in the news and have actual pretty specific numbers, we are using those numbers
        foreach (GroundTarget gt in SilosnTech) {
            // Integer Range excludes the top value, so each silo or station gets 20 to 499 people.
            double startingPopulation = UnityEngine.Random.Range(minSiloCapacity, maxSiloCapacity);
            SetStartingPop(startingPopulation, gt);
        }
        
        // Example: 100 cities give an avg of 15,200,000. Medium scales it by 0.1 to about
        // 1,520,000 per city and Large by 1.1, while Ghostly ignores it for a flat 5000.
        double avg = EarthUrbanPopulation / Cities.Count;
        double avgCityPop;
        if (currentPopType == PopulationType.Ghostly) {
            avgCityPop = minCityCapacity;   
        } else if (currentPopType == PopulationType.Medium) {
            avgCityPop = (double)(avg * 0.1f);    
        } else {    // Large
            avgCityPop = (double)(avg * 1.1f);
        }
        
        double maxPop = avgCityPop * 2;
        // This ratio is 0.5, so each city gets between avgCityPop and twice that, for example 1.52
        // to 3.04 million for Medium.
        float weightingLowerBound = (float)(avgCityPop/maxPop);
        foreach (GroundTarget gt in Cities) {
            double startingPopulation = maxPop * UnityEngine.Random.Range(weightingLowerBound, 1f);
            SetStartingPop(startingPopulation, gt);
        }

    }

    private void SetStartingPop(double startingPopulation, GroundTarget gt) {
        // Populations are rounded to whole people before being added to the total.
        gt.StartingPopulation = Math.Round(startingPopulation, 0);
        this.totalPlanetPopulation += gt.StartingPopulation;
    }

    public void PodLeaveCity(EscapePod pod, GroundTarget city) {
        double originalCityPopulation = city.CurrentPopulation;

        double podPassengerCapacity = UnityEngine.Random.Range(minPodCapacity, maxPodCapacity);
        // A pod takes no more people than remain. With 30 left and a capacity of 200, it takes 30;
        // capacity ranges from 5 to 499.
        double podPassengerCount = Math.Min(podPassengerCapacity, originalCityPopulation);

        city.CurrentPopulation -= podPassengerCount;
        city.LaunchedPods++;

        pod.PassengerCount = (int) podPassengerCount;
        // The origin is the silo clone's instance ID, which PodEscapes and PodDestroyed match
        // later.
        pod.CityOriginID = city.SiloClone.GetInstanceID();
    }

    public void PodEscapes(EscapePod pod, List<GroundTarget> gts) {
        // Both values come from PodLeaveCity, and a pod without them throws.
        if (!pod.PassengerCount.HasValue) throw new ArgumentOutOfRangeException("pod.PassengerCount");
        if (!pod.CityOriginID.HasValue) throw new ArgumentOutOfRangeException("pod.CityOriginID");
        
        foreach (GroundTarget gt in gts) {
            // Only the first target with that ID is credited. If none matches, nothing changes.
            if (gt.SiloClone.GetInstanceID() == pod.CityOriginID) {
                gt.EscapedPods++;
                gt.PeopleEscapedViaPod += (int)pod.PassengerCount;
                return;
            }
        }
    }
    
    public void PodDestroyed(EscapePod pod, List<GroundTarget> gts) {
        if (!pod.PassengerCount.HasValue) throw new ArgumentOutOfRangeException("pod.PassengerCount");
        if (!pod.CityOriginID.HasValue) throw new ArgumentOutOfRangeException("pod.CityOriginID");
        
        foreach (GroundTarget gt in gts) {
            if (gt.SiloClone.GetInstanceID() == pod.CityOriginID) {
                gt.DestroyedPods++;
                gt.PeopleKilledViaPod += (int)pod.PassengerCount;
                return;
            }
        }
    }

    // Only the dead and "left-behind"
    public double CalcHumanCasualties(List<GroundTarget> gts) {
        // Everyone killed in pods counts, plus the people still living in each destroyed target.
        double humanCasualties = 0;

        foreach (GroundTarget gt in gts) {
            humanCasualties += gt.PeopleKilledViaPod;
            if (gt.IsDestroyed) {
                humanCasualties += gt.CurrentPopulation;    // Count the ones that the player intentionally left behind.
            }
        }

        return humanCasualties;
    }
}
