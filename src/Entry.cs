namespace PeldeBex.Munin
{
    /// <summary>
    /// One journal line: what happened (kind and key), when and where. Fields, because the format
    /// parses straight into them.
    /// </summary>
    internal sealed class Entry
    {
        public int Seq;
        public string Kind;
        public string Key;
        /// <summary>-1 means no day.</summary>
        public int Day;
        public bool HasPlace;
        public float X;
        public float Z;
        public string Biome;

        public bool HasDay
        {
            get { return Day >= 0; }
        }

        public string Id
        {
            get { return JournalStore.IdOf(Kind, Key); }
        }
    }

    /// <summary>When and where an act happened, before it becomes an entry.</summary>
    internal struct Moment
    {
        public int Day;
        public bool HasPlace;
        public float X;
        public float Z;
        public string Biome;
    }

    /// <summary>A kind and key the game already knew when the journal began.</summary>
    internal struct Known
    {
        public readonly string Kind;
        public readonly string Key;

        public Known(string kind, string key)
        {
            Kind = kind;
            Key = key;
        }
    }

    /// <summary>The naming policy: what an entry's thing and a biome are called in the saga.</summary>
    internal interface ISagaNames
    {
        string Thing(Entry entry);
        string BiomeName(string biome);
    }
}
