/*
 * Builds a fixed catalogue of named formations in the constructor and looks them up by name. Each
 * formation lists positions for silos, cities and tech. Most hand-placed layouts use x and y
 * offsets within 0.9 of the centre on the plane z = -1. Spread and LightSpread hold only counts of
 * zero vectors, and the screensaver entry holds nothing. FindFormation returns the shared
 * instance, so edits a caller makes to its lists persist for later lookups on the same catalogue.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GTFormations {
   /// <summary>
   /// Kept in insertion order; every name added is distinct, so the order does not change which
   /// formation a lookup finds.
   /// </summary>
   private List<GTFormation> formations;

   /// <summary>
   /// Each constant is both a formation's Name and the key FindFormation compares by exact string
   /// equality, so spelling, spaces and case must match.
   /// </summary>
   public const string FORMATION_Tutorial = "Tutorial";
   public const string FORMATION_TwoByTwo = "TwoByTwo";
   public const string FORMATION_Fortress = "Fortress";
   public const string FORMATION_Fortress2 = "Fortress2";
   public const string FORMATION_Cornered = "Cornered";
   public const string FORMATION_Distant_Tech = "Distant Tech";
   public const string FORMATION_Distant_Tech2 = "Distant Tech2";
   public const string FORMATION_Inner_City = "Inner City";
   public const string FORMATION_Lonely_Guard = "Lonely Guard";
   public const string FORMATION_Tipped = "Tipped";
   public const string FORMATION_Tipped_2 = "Tipped2";
   public const string FORMATION_Walled = "Walled";
   public const string FORMATION_Spread = "Spread";
   public const string FORMATION_LightSpread = "LightSpread";
   public const string FORMATION_ScreensaverMode = "None (Screensaver Mode)";

   public GTFormations() {
      formations = new List<GTFormation>();

      GTFormation formation = new GTFormation(FORMATION_Spread);
      // Spread gets 10 tech, 10 silos and 10 cities, all at the origin because new Vector3() is
      // the zero vector; only the counts carry information.
      int n = 10;
      int m = 10;
      int p = 10;

      for (int i = 0; i < n; i++) { //fake it
         formation.positionTech.Add(new Vector3());
      }

      for (int i = 0; i < m; i++) { //fake it
         formation.positionSilos.Add(new Vector3());
      }

      for (int i = 0; i < p; i++) { //fake it
         formation.positionCities.Add(new Vector3());
      }
      formations.Add(formation);

      // LightSpread follows the same pattern with 6 of each kind.
      formation = new GTFormation(FORMATION_LightSpread);
      n = 6;
      m = 6;
      p = 6;

      for (int i = 0; i < n; i++) { //fake it
         formation.positionTech.Add(new Vector3());
      }

      for (int i = 0; i < m; i++) { //fake it
         formation.positionSilos.Add(new Vector3());
      }

      for (int i = 0; i < p; i++) { //fake it
         formation.positionCities.Add(new Vector3());
      }
      formations.Add(formation);

      // All three lists stay empty, so every count for this entry is 0.
      formation = new GTFormation(FORMATION_ScreensaverMode);
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Tutorial);
      // Tutorial alone uses unit direction vectors instead of the z = -1 plane, with the two
      // cities at z = +1 and z = -1: 4 silos, 2 cities, no tech.
      formation.positionSilos.Add(Vector3.up);
      formation.positionSilos.Add(Vector3.down);
      formation.positionSilos.Add(Vector3.left);
      formation.positionSilos.Add(Vector3.right);
      formation.positionCities.Add(Vector3.forward);
      formation.positionCities.Add(Vector3.back);
      formations.Add(formation);


      formation = new GTFormation(FORMATION_TwoByTwo);
      // TwoByTwo has 8 cities and 2 silos, no tech; each pair is mirrored through the origin, e.g.
      // (-0.2, -0.1) and (0.2, 0.1).
      formation.positionCities.Add(new Vector3(-0.2f, 0, -1));
      formation.positionCities.Add(new Vector3(0.2f, 0, -1));

      formation.positionSilos.Add(new Vector3(-0.2f, -0.1f, -1));
      formation.positionSilos.Add(new Vector3(0.2f, 0.1f, -1));

      formation.positionCities.Add(new Vector3(-0.2f, -0.2f, -1));
      formation.positionCities.Add(new Vector3(0.2f, 0.2f, -1));

      formation.positionCities.Add(new Vector3(-0.3f, -0.1f, -1));
      formation.positionCities.Add(new Vector3(-0.1f, -0.1f, -1));

      formation.positionCities.Add(new Vector3(0.3f, 0.1f, -1));
      formation.positionCities.Add(new Vector3(0.1f, 0.1f, -1));
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Inner_City);
      // Inner City has one central city, silos 0.3 out on the axes and tech on the diagonals,
      // giving 1 city, 4 silos and 4 tech.
      formation.positionCities.Add(new Vector3(0, 0, -1));

      formation.positionSilos.Add(new Vector3(0, 0.3f, -1));
      formation.positionSilos.Add(new Vector3(0, -0.3f, -1));
      formation.positionSilos.Add(new Vector3(0.3f, 0, -1));
      formation.positionSilos.Add(new Vector3(-0.3f, 0, -1));

      formation.positionTech.Add(new Vector3(0.3f, 0.3f, -1));
      formation.positionTech.Add(new Vector3(-0.3f, 0.3f, -1));
      formation.positionTech.Add(new Vector3(-0.3f, -0.3f, -1));
      formation.positionTech.Add(new Vector3(0.3f, -0.3f, -1));
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Cornered);
      // Cornered puts 2 tech and 3 silos on the axes through the centre, with 4 cities at x =
      // ±0.4, y = ±0.2.
      formation.positionTech.Add(new Vector3(-0.3f, 0f, -1));
      formation.positionTech.Add(new Vector3(0.3f, 0f, -1));
      formation.positionSilos.Add(new Vector3(0, 0, -1));
      formation.positionSilos.Add(new Vector3(0, 0.3f, -1));
      formation.positionSilos.Add(new Vector3(0, -0.3f, -1));

      formation.positionCities.Add(new Vector3(-0.4f, 0.2f, -1));
      formation.positionCities.Add(new Vector3(-0.4f, -0.2f, -1));
      formation.positionCities.Add(new Vector3(0.4f, 0.2f, -1));
      formation.positionCities.Add(new Vector3(0.4f, -0.2f, -1));
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Fortress);
      // Fortress has 2 tech near the centre, 4 cities 0.3 out on the axes and 4 silos further out
      // at (±0.3, ±0.6).
      formation.positionTech.Add(new Vector3(-0.1f, -0.1f, -1));
      formation.positionTech.Add(new Vector3(0.1f, 0.1f, -1));
      formation.positionCities.Add(new Vector3(0, 0.3f, -1));
      formation.positionCities.Add(new Vector3(0, -0.3f, -1));
      formation.positionCities.Add(new Vector3(0.3f, 0, -1));
      formation.positionCities.Add(new Vector3(-0.3f, 0, -1));

      formation.positionSilos.Add(new Vector3(-0.3f, 0.6f, -1));
      formation.positionSilos.Add(new Vector3(0.3f, 0.6f, -1));
      formation.positionSilos.Add(new Vector3(-0.3f, -0.6f, -1));
      formation.positionSilos.Add(new Vector3(0.3f, -0.6f, -1));
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Fortress2);
      // Fortress2 reuses Fortress's positions but splits the ring and outer spots between kinds.
      // Silos take the top, the right and both x = 0.3 outer spots, and cities take the bottom,
      // the left and both x = -0.3 spots, so it also has 2 tech, 4 silos and 4 cities.
      formation.positionTech.Add(new Vector3(-0.1f, -0.1f, -1));
      formation.positionTech.Add(new Vector3(0.1f, 0.1f, -1));
      formation.positionSilos.Add(new Vector3(0, 0.3f, -1));
      formation.positionCities.Add(new Vector3(0, -0.3f, -1));
      formation.positionSilos.Add(new Vector3(0.3f, 0, -1));
      formation.positionCities.Add(new Vector3(-0.3f, 0, -1));

      formation.positionCities.Add(new Vector3(-0.3f, 0.6f, -1));
      formation.positionSilos.Add(new Vector3(0.3f, 0.6f, -1));
      formation.positionCities.Add(new Vector3(-0.3f, -0.6f, -1));
      formation.positionSilos.Add(new Vector3(0.3f, -0.6f, -1));
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Lonely_Guard);
      // Lonely Guard inverts Inner City: one central silo ringed by 4 cities on the axes, with 4
      // tech on the diagonals.
      formation.positionSilos.Add(new Vector3(0, 0, -1));
      formation.positionCities.Add(new Vector3(0, 0.3f, -1));
      formation.positionCities.Add(new Vector3(0, -0.3f, -1));
      formation.positionCities.Add(new Vector3(0.3f, 0, -1));
      formation.positionCities.Add(new Vector3(-0.3f, 0, -1));
      formation.positionTech.Add(new Vector3(0.3f, 0.3f, -1));
      formation.positionTech.Add(new Vector3(-0.3f, 0.3f, -1));
      formation.positionTech.Add(new Vector3(-0.3f, -0.3f, -1));
      formation.positionTech.Add(new Vector3(0.3f, -0.3f, -1));
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Distant_Tech);
      // Distant Tech places 2 silos and 2 cities 0.3 from the centre, with both tech at y = -0.6,
      // apart from the rest.
      formation.positionSilos.Add(new Vector3(-0.3f, 0, -1));
      formation.positionSilos.Add(new Vector3(0.3f, 0, -1));
      formation.positionCities.Add(new Vector3(0, 0.3f, -1));
      formation.positionCities.Add(new Vector3(0, -0.3f, -1));
      formation.positionTech.Add(new Vector3(0, -0.6f, -1));
      formation.positionTech.Add(new Vector3(-0.6f, -0.6f, -1));
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Distant_Tech2);
      // Distant Tech2 adds a third silo at x = 0.6 and a third tech between the other two: 3
      // silos, 2 cities, 3 tech.
      formation.positionSilos.Add(new Vector3(-0.3f, 0, -1));
      formation.positionSilos.Add(new Vector3(0.3f, 0, -1));
      formation.positionSilos.Add(new Vector3(0.6f, 0, -1));
      formation.positionCities.Add(new Vector3(0, 0.3f, -1));
      formation.positionCities.Add(new Vector3(0, -0.3f, -1));
      formation.positionTech.Add(new Vector3(0, -0.6f, -1));
      formation.positionTech.Add(new Vector3(-0.3f, -0.6f, -1));
      formation.positionTech.Add(new Vector3(-0.6f, -0.6f, -1));
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Tipped);
      // Tipped has a central city and two arms mirrored through the origin, each running tech,
      // city, silo outward in y steps of 0.3: 3 cities, 2 tech, 2 silos.
      formation.positionCities.Add(new Vector3(0, 0, -1));
      formation.positionTech.Add(new Vector3(-0.3f, 0.3f, -1));
      formation.positionCities.Add(new Vector3(-0.3f, 0.6f, -1));
      formation.positionSilos.Add(new Vector3(-0.3f, 0.9f, -1));
      formation.positionTech.Add(new Vector3(0.3f, -0.3f, -1));
      formation.positionCities.Add(new Vector3(0.3f, -0.6f, -1));
      formation.positionSilos.Add(new Vector3(0.3f, -0.9f, -1));
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Walled);
      // Walled keeps the same arms around a central silo, with each arm ordered city, silo, tech:
      // 3 silos, 2 cities, 2 tech.
      formation.positionSilos.Add(new Vector3(0, 0, -1));
      formation.positionCities.Add(new Vector3(-0.3f, 0.3f, -1));
      formation.positionSilos.Add(new Vector3(-0.3f, 0.6f, -1));
      formation.positionTech.Add(new Vector3(-0.3f, 0.9f, -1));
      formation.positionCities.Add(new Vector3(0.3f, -0.3f, -1));
      formation.positionSilos.Add(new Vector3(0.3f, -0.6f, -1));
      formation.positionTech.Add(new Vector3(0.3f, -0.9f, -1));
      formations.Add(formation);

      formation = new GTFormation(FORMATION_Tipped_2);
      // Tipped2 is Tipped plus a silo beside the centre at x = ±0.3, giving 3 cities, 4 silos and
      // 2 tech.
      formation.positionCities.Add(new Vector3(0, 0, -1));
      formation.positionSilos.Add(new Vector3(-0.3f, 0f, -1));
      formation.positionTech.Add(new Vector3(-0.3f, 0.3f, -1));
      formation.positionCities.Add(new Vector3(-0.3f, 0.6f, -1));
      formation.positionSilos.Add(new Vector3(-0.3f, 0.9f, -1));
      formation.positionSilos.Add(new Vector3(0.3f, 0f, -1));
      formation.positionTech.Add(new Vector3(0.3f, -0.3f, -1));
      formation.positionCities.Add(new Vector3(0.3f, -0.6f, -1));
      formation.positionSilos.Add(new Vector3(0.3f, -0.9f, -1));
      formations.Add(formation);
   }

   public GTFormation FindFormation(string name) {
      // Returns the first formation whose Name equals the argument, or null when none does, e.g.
      // for a differently cased name.
      return formations.Where(f => f.Name == name).FirstOrDefault();
   }
}
