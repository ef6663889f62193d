using System.Collections.Generic;

namespace PeldeBex.Munin
{
    // WHEN each counted thing gets remembered.
    internal static class Milestones
    {
        // Building remembers the hall, not the sheds.
        public const int HallPieces = 100;
        public const int DayStep = 10;
        public const int DeathStep = 10;

        // Distance climbs a 1-2-5 ladder in km — 1, 2, 5, 10, 20, 50, 100 ...
        public static IEnumerable<long> DistanceSteps()
        {
            // The loop stops after scale 10^9, so the top rung is 5×10^9 km.
            for (long scale = 1; scale <= 1000000000L; scale *= 10)
            {
                yield return scale;
                yield return scale * 2;
                yield return scale * 5;
            }
        }

        // Every rung passed between two totals in metres, smallest first, so a jump over several
        // of them still sees each one. Empty when either total is NaN or the total did not grow.
        public static List<long> DistancePassed(double beforeMetres, double afterMetres)
        {
            var passed = new List<long>();
            // NaN fails every comparison. Without this check, a NaN after-total would add every
            // rung above the before-total.
            if (double.IsNaN(beforeMetres) || double.IsNaN(afterMetres) || afterMetres <= beforeMetres)
                return passed;
            foreach (long km in DistanceSteps())
            {
                double metres = km * 1000.0;
                // From 1,500 m to 6,000 m, the rungs passed are 2 and 5 km.
                if (metres > afterMetres) break;
                if (metres > beforeMetres) passed.Add(km);
            }
            return passed;
        }

        public static bool IsDeathMilestone(int deathNumber)
        {
            // Deaths 1, 10, 20, 30 and so on.
            return deathNumber == 1 || (deathNumber > 0 && deathNumber % DeathStep == 0);
        }

        public static bool IsDayMilestone(int day)
        {
            // Days 10, 20, 30 and so on; day 0 never.
            return day > 0 && day % DayStep == 0;
        }

        public static bool IsHall(int piecesInRange)
        {
            return piecesInRange >= HallPieces;
        }
    }
}
