using System.Collections.Generic;
using System.Globalization;

namespace PeldeBex.Munin
{
    // The rules that turn an act into journal entries. Every entry goes through JournalStore.Add,
    // so an event is written once however often the game repeats it.
    internal static class Chronicle
    {
        // What the game already knew goes in with no day and no place, so it reads under "Before
        // Munin remembered"; then the beginning itself, on the day. Returns how many were written.
        public static int Begin(JournalStore store, int day, IEnumerable<Known> known)
        {
            int written = 0;
            foreach (Known k in known)
            {
                if (store.Add(k.Kind, k.Key, -1, false, 0f, 0f, "") != null) written++;
            }
            if (store.Add("began", "", day, false, 0f, 0f, "") != null) written++;
            return written;
        }

        // Null when the first is already in the journal.
        public static Entry First(JournalStore store, string kind, string key, Moment moment)
        {
            return store.Add(kind, key, moment.Day, moment.HasPlace, moment.X, moment.Z, moment.Biome);
        }

        // Every death is counted; only the milestones are written.
        public static Entry Death(JournalStore store, Moment moment)
        {
            int deaths = (int)store.GetCount(JournalStore.DeathsCount) + 1;
            store.SetCount(JournalStore.DeathsCount, deaths);
            return Milestones.IsDeathMilestone(deaths) ? First(store, "death", Number(deaths), moment) : null;
        }

        public static Entry Morning(JournalStore store, int day, Moment moment)
        {
            return Milestones.IsDayMilestone(day) ? First(store, "day", Number(day), moment) : null;
        }

        // Adds the metres to the count and writes one entry for each rung passed, keyed in km.
        public static List<Entry> Distance(JournalStore store, string count, string kind, double metres, Moment moment)
        {
            double before = store.GetCount(count);
            double after = before + metres;
            store.SetCount(count, after);
            var written = new List<Entry>();
            foreach (long km in Milestones.DistancePassed(before, after))
            {
                Entry e = First(store, kind, km.ToString(CultureInfo.InvariantCulture), moment);
                if (e != null) written.Add(e);
            }
            return written;
        }

        private static string Number(int n)
        {
            return n.ToString(CultureInfo.InvariantCulture);
        }
    }
}
