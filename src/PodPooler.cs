/*
 * Keeps a reusable set of escape pod instances, where an inactive clone means a free pod. It
 * creates 20 inactive pods up front and hands out the first inactive one by activating it. When
 * none is free, it grows by one active pod at a time up to 500. Callers free a pod by deactivating
 * its clone.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

// A simple poppooler
public class PodPooler
{
    private GameObject PodPrefab;
    private List<EscapePod> pooledPods;
    private int poolStartAmount = 20;
    private int poolLimit = 500;
    private bool willGrow = true;

    public PodPooler(GameObject podPrefab) {
       this.PodPrefab = podPrefab;
       pooledPods = new List<EscapePod>();
       
       AddPods(poolStartAmount);
    }

    void AddPods(int amount) {
        for (int i=0; i < amount; i++) {
            AddPod(false);
        }
    }

    EscapePod AddPod(bool isActive) {
        GameObject clone = GameObject.Instantiate(PodPrefab);
        clone.SetActive(isActive);
        EscapePod pod = new EscapePod(clone);
        pooledPods.Add(pod);
        return pod;
    }

    /// <summary>
    /// Scans in creation order, so lower pods are reused first. Returns null once all 500 pods are
    /// active.
    /// </summary>
    public EscapePod GetPooledPod() {
        foreach (EscapePod pod in pooledPods) {
            if (!pod.PodClone.activeSelf) {
                pod.PodClone.SetActive(true);
                return pod;
            }
        }

        if (willGrow && pooledPods.Count < poolLimit) {
            EscapePod pod = AddPod(true);
            return pod;
        }
        
        return null;
    }

    public List<EscapePod> GetActivePods() {
        return pooledPods.Where(p => p.PodClone.activeSelf).ToList();
    }

    /// <summary>
    /// Destroys every pod, active or not, and empties the pool.
    /// </summary>
    public void Cleanup() {
        foreach (EscapePod pod in pooledPods) {
            pod.Destroy();
        }
        pooledPods.Clear();
    }
}
