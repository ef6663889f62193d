/*
 * Turns journal entries and biome keys into display names taken from the game's item database and
 * localisation. Both public lookups first call CheckLanguage, then answer from a shared cache
 * keyed by kind and key. Item kinds resolve through the item prefab's shared name, stations and
 * bosses localise the key itself, and biomes parse the key into the game's biome enum. Localize
 * rejects untranslated text and strips tags, and Lower lower-cases only for English or an unknown
 * language.
 */
using System;
using System.Collections.Generic;

namespace PeldeBex.Munin
{
    // Game-side implementation of the naming policy. Answers are cached until the game's
    // language changes, and each lookup is guarded, because an uncaught exception in a game
    // hook takes the hook down.
    internal sealed class GameNames : ISagaNames
    {
        /// <summary>
        /// Keys are kind, a tab, then key, so the same key under "ore" and "metal" gets two slots;
        /// biome keys use the prefix "biome".
        /// </summary>
        private readonly Dictionary<string, string> _cache = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Stays null until a language is read, and returns to null while Localization is
        /// unavailable; Lower treats null like English.
        /// </summary>
        private string _language;

        public string Thing(Entry entry)
        {
            if (entry == null) return null;
            CheckLanguage();
            string key = entry.Kind + "\t" + entry.Key;
            string cached;
            if (_cache.TryGetValue(key, out cached)) return cached;

            string name = null;
            switch (entry.Kind)
            {
                case "ore":
                    if (ObjectDB.instance != null) name = Lower(ItemName(entry.Key));
                    break;
                case "metal":
                    if (ObjectDB.instance != null) name = Lower(ItemName(entry.Key));
                    break;
                case "trophy":
                    if (ObjectDB.instance != null) name = ItemName(entry.Key);
                    break;
                case "station":
                    name = Lower(Localize(entry.Key));
                    break;
                case "boss":
                case "miniboss":
                    name = Localize(entry.Key);
                    break;
            }
            // Empty results are not cached, so a lookup made before ObjectDB.instance exists is
            // tried again on the next call.
            if (!string.IsNullOrEmpty(name)) _cache[key] = name;
            return name;
        }

        public string BiomeName(string biome)
        {
            if (string.IsNullOrEmpty(biome)) return null;
            CheckLanguage();
            string key = "biome\t" + biome;
            string cached;
            if (_cache.TryGetValue(key, out cached)) return cached;

            string name = null;
            try
            {
                // A key that names no Heightmap.Biome member makes Enum.Parse throw; the catch
                // turns that into null, which is then not cached.
                name = Localize(BiomeSector.GetBiomeName((Heightmap.Biome)Enum.Parse(typeof(Heightmap.Biome), biome)));
            }
            catch (Exception) { name = null; }
            if (!string.IsNullOrEmpty(name)) _cache[key] = name;
            return name;
        }

        private void CheckLanguage()
        {
            string now = null;
            try { now = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : null; }
            catch (Exception) { }
            // A switch from English to German clears every cached name, so the next lookups fetch
            // German names; an unchanged language keeps the cache.
            if (now != _language)
            {
                _cache.Clear();
                _language = now;
            }
        }

        private static string ItemName(string prefab)
        {
            // Callers check ObjectDB.instance before calling this.
            var go = ObjectDB.instance.GetItemPrefab(prefab);
            var drop = go != null ? go.GetComponent<ItemDrop>() : null;
            return drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null
                ? Localize(drop.m_itemData.m_shared.m_name)
                : null;
        }

        // A localisation that still starts with $ or [ is taken as untranslated. Tags are stripped
        // so rich text does not leak into the plain journal.
        private static string Localize(string token)
        {
            if (string.IsNullOrEmpty(token)) return null;
            string text = null;
            try { text = Localization.instance != null ? Localization.instance.Localize(token) : null; }
            catch (Exception) { }
            if (string.IsNullOrEmpty(text) || text.StartsWith("$", StringComparison.Ordinal)
                || text.StartsWith("[", StringComparison.Ordinal)) return null;
            return StripTags(text);
        }

        // Saga prose lower-cases names mid-sentence ("the first copper was pulled") — in English.
        // Other languages get the game's own casing back.
        private string Lower(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            return _language == null || _language == "English" ? name.ToLowerInvariant() : name;
        }

        private static string StripTags(string text)
        {
            // Text with no '<' comes back unchanged; otherwise everything from '<' through '>' is
            // dropped, so "<b>Iron</b>" gives "Iron" and an unclosed '<' drops the rest.
            if (text.IndexOf('<') < 0) return text;
            var sb = new System.Text.StringBuilder(text.Length);
            bool inTag = false;
            foreach (char c in text)
            {
                if (c == '<') inTag = true;
                else if (c == '>') inTag = false;
                else if (!inTag) sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
