// Stand-in for UnityEngine's math types: Random, one shared generator used from the main thread.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        // In [0, 1], both ends included.
        public static float value => (float)(generator.Next(0x1000001) / (double)0x1000000);

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = generator.NextDouble() * 2.0 - 1.0;
                double phi = generator.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), (float)z);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double r = Math.Sqrt(generator.NextDouble());
                double phi = generator.NextDouble() * 2.0 * Math.PI;
                return new Vector2((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)));
            }
        }

        // Uniformly distributed over all rotations.
        public static Quaternion rotation
        {
            get
            {
                double u1 = generator.NextDouble();
                double a = generator.NextDouble() * 2.0 * Math.PI;
                double b = generator.NextDouble() * 2.0 * Math.PI;
                double s1 = Math.Sqrt(1.0 - u1);
                double s2 = Math.Sqrt(u1);
                return new Quaternion((float)(s1 * Math.Sin(a)), (float)(s1 * Math.Cos(a)),
                    (float)(s2 * Math.Sin(b)), (float)(s2 * Math.Cos(b)));
            }
        }
    }
}
