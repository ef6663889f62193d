namespace PeldeBex.Core
{
    // Who the mod is: the GUID its patches go under, and the name and version it shows.
    public sealed class ModInfo
    {
        public readonly string Guid;
        public readonly string Name;
        public readonly string Version;

        public ModInfo(string guid, string name, string version)
        {
            Guid = guid;
            Name = name;
            Version = version;
        }
    }
}
