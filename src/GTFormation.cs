/*
 * Holds one named layout as three position lists for silos, cities and tech, each starting empty,
 * with a count method for each list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GTFormation {
   public string Name;
   public List<Vector3> positionSilos;
   public List<Vector3> positionCities;
   public List<Vector3> positionTech;

   public GTFormation(string pName) {
      Name = pName;
      positionSilos = new List<Vector3>();
      positionCities = new List<Vector3>();
      positionTech = new List<Vector3>();
   }

   public int SiloCount() {
      return positionSilos.Count();
   }

   public int CityCount() {
      return positionCities.Count();
   }

   public int TechCount() {
      return positionTech.Count();
   }
}
