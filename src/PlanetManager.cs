/*
 * Sets up a planet prefab's layered children, chooses which of three suns is shown, and spawns an
 * asteroid belt around the origin. Initialise must run first, because it looks up the layer
 * transforms and creates the asteroid list and stopwatch that the other methods use. SetLoaded
 * toggles the cloud layer and times the load, and Update spins the clouds only while loaded.
 * Cleanup destroys the asteroid clones, suns and layers before clearing their references.
 */
using System.Diagnostics;
using System.Collections.Generic;
using PAS;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PlanetManager : MonoBehaviour {
        
    public GameObject RedSun;
    public GameObject YellowSun;
    public GameObject WhiteSun;
    public double CloudOrbitSpeedFactor = 0.60;

    Transform PlanetLayer;
    Transform CloudLayer;
    Transform AtmosLayer;
    Transform EffectsLayer;
    /// <summary>
    /// Gates cloud rotation in Update and is set only through SetLoaded.
    /// </summary>
    bool isLoaded = false;
    /// <summary>
    /// Every spawned asteroid, used both for spacing checks and for Cleanup.
    /// </summary>
    List<Asteroid> asteroids;
    GameObject currentSun;
    Stopwatch stopWatch;        // Debug Load Times

    public void Initialise(float PlanetRadius, bool hasAtmosphere, string ActiveSunName) {
        // Layers are found by child name, so CloudLayer and AtmosLayer must sit under PlanetLayer,
        // and EffectsLayer directly under this object.
        PlanetLayer = transform.Find("PlanetLayer");
        CloudLayer = PlanetLayer.transform.Find("CloudLayer");
        AtmosLayer = PlanetLayer.transform.Find("AtmosLayer");
        EffectsLayer = transform.Find("EffectsLayer");
        
        // At most one sun can match the name. If none matches, currentSun stays null.
        RedSun.SetActive(ActiveSunName == "Red");
        YellowSun.SetActive(ActiveSunName == "Yellow");
        WhiteSun.SetActive(ActiveSunName == "White");
        
        if (RedSun.activeSelf) {
            currentSun = RedSun;
        } else if (YellowSun.activeSelf) {
            currentSun = YellowSun;
        } else if (WhiteSun.activeSelf) {
            currentSun = WhiteSun;
        }
        
        AtmosphereRenderer atmos = AtmosLayer.GetComponent<AtmosphereRenderer>();
        
        if (hasAtmosphere) {
            atmos.enabled = true;
            // The atmosphere shell is drawn 0.01 units beyond the planet surface and lit from the
            // chosen sun.
            atmos.planetRadius = PlanetRadius + 0.01f;
            atmos.sunCenter = currentSun.transform;    
        } else {
            // Without an atmosphere, the renderer component is removed at once and its layer is
            // hidden.
            DestroyImmediate(atmos);
            AtmosLayer.gameObject.SetActive(false);
        }
        
        // Effects extend beyond the planet: a radius of 1 gives a scale of 2.45.
        float scale = PlanetRadius * 2 + 0.45f;

        EffectsLayer.transform.localScale = new Vector3(scale, scale, scale);

        asteroids = new List<Asteroid>();
        stopWatch = new Stopwatch();
    }

    public void SetAtmosphereColor(Vector4 hdrColour) {
        AtmosLayer.GetComponent<AtmosphereRenderer>().material.SetColor("_SunColor", hdrColour);
    }

    public void SetLoaded(bool loaded) {
        isLoaded = loaded;
        CloudLayer.gameObject.SetActive(loaded);
        if (!isLoaded) {
            // Loading starts the stopwatch, and finishing it logs the elapsed milliseconds. The
            // stopwatch is not reset here, so time from earlier load cycles adds up.
            stopWatch.Start();    
        } else {
            stopWatch.Stop();
            Debug.Log(stopWatch.ElapsedMilliseconds);    
        }
    
    }

    

    void Update() {
        if (isLoaded) {
            // Turns the clouds about the down axis by CloudOrbitSpeedFactor degrees per second
            // (0.6 by default), using smoothed frame time.
            CloudLayer.Rotate(Vector3.down, (float)CloudOrbitSpeedFactor * Time.smoothDeltaTime);    
        }
    }

    public Transform GetPlanetLayer() {
        return PlanetLayer;
    }

    public Transform GetCloudLayer() {
        return CloudLayer;
    }

    public Transform GetEffectsLayer() {
        return EffectsLayer;
    }

    public void Cleanup() {
        // Asteroid clones are destroyed first, then the suns, then the layers, while the
        // references are still valid.
        foreach (Asteroid ast in asteroids) {
            DestroyImmediate(ast.PrefabClone);
        }
        asteroids.Clear();
        asteroids = null;
            
        DestroyImmediate(RedSun);
        DestroyImmediate(YellowSun);
        DestroyImmediate(WhiteSun);
        currentSun = null;
        RedSun = null;
        YellowSun = null;
        WhiteSun = null;
        
        DestroyImmediate(CloudLayer.gameObject);
        DestroyImmediate(EffectsLayer.gameObject);
        DestroyImmediate(PlanetLayer.gameObject);
        PlanetLayer = null;
        CloudLayer = null;
        EffectsLayer = null;
        stopWatch = null;
    }

    public void GenerateAsteroidClusters(List<GameObject> asteroidPrefabs, Transform sunLight) {

        //Spawn asteroids clusters
        for (int k = 0, n = 1; k < n; k++) {
            // Only one pass runs (n = 1, so k = 0). The cluster therefore starts 150 to 599 units
            // out along the sun light's forward direction.
            int sph_distance = UnityEngine.Random.Range(150, 600);
            Vector3 cluster_pos;

            cluster_pos = k == 0 ? sunLight.forward : -sunLight.forward;
            cluster_pos = Vector3.zero + cluster_pos.normalized * sph_distance;
            int sign = 1;

            if (UnityEngine.Random.Range(0f, 1f) > 0.5f) {
                sign = -1;
            }

            // A coin flip gives the x and y offsets the same sign, pushing the start away from the
            // light axis.
            cluster_pos.y += UnityEngine.Random.Range(sign * 120, sign * 400);
            cluster_pos.x += UnityEngine.Random.Range(sign * 120, sign * 400);

            int distToEnd = UnityEngine.Random.Range(500, 2000);
            // The belt runs 500 to 1999 units along the light's right vector. Asteroids are spread
            // evenly along it by Lerp with i / number_of_asteroids, so with 100 asteroids the 50th
            // sits at the midpoint.
            Vector3 EndPos = cluster_pos + sunLight.right * distToEnd;

            int number_of_asteroids = UnityEngine.Random.Range(100, 800);

            for (float i = 0; i < number_of_asteroids; i++) {
                Vector3 newpos = Vector3.Lerp(cluster_pos, EndPos, i / number_of_asteroids);
                float scale = UnityEngine.Random.Range(0.06f, 0.8f);

                bool safeLocationFound = false;
                int tries = 0;

                Vector3 randomPos = Vector3.zero;

                // Each asteroid tries random positions 10 to 99 units from its slot, up to 5000
                // times. If none is clear, the last position tried is used anyway.
                while (!safeLocationFound) {
                    float distance = UnityEngine.Random.Range(10, 100);
                    randomPos = newpos + UnityEngine.Random.onUnitSphere * distance;

                    safeLocationFound = CheckSafeAsteroidLocation(randomPos, scale);
                    tries++;

                    if (tries > 5000) {
                        Debug.Log("Failed Safe Asteroid");
                        break;
                    }


                }

                // Random.Range(0, 5) picks an index from 0 to 4, so asteroidPrefabs needs at least
                // five entries.
                GameObject clone = Instantiate(asteroidPrefabs[UnityEngine.Random.Range(0, 5)], randomPos, UnityEngine.Random.rotation);
                clone.transform.localScale = new Vector3(scale, scale, scale);

                Asteroid ast = new Asteroid(clone, scale);

                asteroids.Add(ast);
            }

        }
    }

    /// <summary>
    /// Treats each asteroid as a sphere whose radius is its scale. A position is rejected if it
    /// overlaps any existing asteroid, and an empty list accepts any position.
    /// </summary>
    public bool CheckSafeAsteroidLocation(Vector3 asteroidPos, float asteroidRadius) {
        foreach(Asteroid ast in asteroids) {
            if(Vector3.Distance(asteroidPos, ast.PrefabClone.transform.position) < (asteroidRadius + ast.Radius)) {
                return false;
            }
        }

        return true;
    }


    public void SetSunPosition(GameObject sunLight, float sunDistance) {
        // The light is placed opposite its forward direction so it shines toward the origin. For
        // example, forward (0,0,1) with a distance of 100 puts it at (0,0,-100), and the visible
        // sun is moved to the same spot.
        Vector3 direction = -sunLight.transform.forward;

        sunLight.transform.position = direction * sunDistance;

        if (currentSun != null) {
            currentSun.transform.position = sunLight.transform.position;    
        }
    }


}
