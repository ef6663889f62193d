using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using PeldeBex.Core;

namespace PeldeBex.Munin
{
    // The writing itself: does this sign carry the tag.
    internal static class SagaTag
    {
        public const string Tag = "[saga]";

        // The tag and nothing else — case-insensitive, surrounding whitespace allowed.
        public static bool IsTag(string signText)
        {
            // Text shorter than the tag cannot match.
            if (signText == null || signText.Length < Tag.Length) return false;
            int start = 0, end = signText.Length;
            while (start < end && char.IsWhiteSpace(signText[start])) start++;
            while (end > start && char.IsWhiteSpace(signText[end - 1])) end--;
            // Only the trimmed span is compared: " [SAGA] " matches, but "[saga] x" does not.
            return end - start == Tag.Length
                && string.Compare(signText, start, Tag, 0, Tag.Length, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }

    // Tagged signs, those still in the world, and the part that swaps their words.
    internal static class SagaSigns
    {
        /// <summary>
        /// Unity's == reports destroyed objects as null, which is how the pruning finds them.
        /// </summary>
        private static readonly HashSet<Sign> Signs = new HashSet<Sign>();
        private static float _nextFault;

        public static void Register(Sign sign)
        {
            if (sign == null) return;
            // Pruning only once the set is past 512 keeps registration from scanning it every
            // time.
            if (Signs.Count > 512) Signs.RemoveWhere(s => s == null); // crowded: drop the destroyed ones
            Signs.Add(sign);
        }

        // A sign that carries the tag shows the saga's most recent days instead, local only.
        public static void Apply(Sign sign)
        {
            if (sign == null || sign.m_textWidget == null || !sign.m_isViewable) return;
            // The stored text is checked, not the widget, so a sign already showing saga lines is
            // still known by its tag.
            if (!SagaTag.IsTag(sign.m_currentText)) return;

            string words = MuninControl.SignText();
            // Only the widget's text changes; m_currentText keeps the tag. A null saga text leaves
            // the sign as it is.
            if (words != null && sign.m_textWidget.text != words) sign.m_textWidget.text = words;
        }

        // After the journal changes: refresh the signs still in the world, dropping destroyed ones.
        public static void RefreshAll()
        {
            if (Signs.Count == 0) return;
            Signs.RemoveWhere(s => s == null);
            foreach (var sign in Signs)
            {
                // One failing sign does not stop the rest.
                try { Apply(sign); }
                catch (Exception ex) { Fault(ex); }
            }
        }

        // True when the sign's stored text is the tag, which is then handed back.
        // False for any other sign.
        public static bool TryStoredTag(Sign sign, out string stored)
        {
            stored = null;
            if (sign == null || !SagaTag.IsTag(sign.m_currentText)) return false;
            stored = sign.m_currentText;
            return true;
        }

        private static void Fault(Exception ex)
        {
            // At most one log line every 30 seconds of unscaled time.
            if (Time.unscaledTime < _nextFault) return;
            _nextFault = Time.unscaledTime + 30f;
            Log.Error("Munin could not update a saga sign: " + ex);
        }
    }
}
