/*
 * Builds, once, the tables that give a Chinese character a pinyin initial or a stroke count. Each
 * set holds the characters of a run of two-byte codes in a code page, decoded through Encoding.
 * GB2312 (936) runs give letters, and Big5 (950) runs give stroke counts, where one count can take
 * a run in each of Big5's two levels. Codes decodes a run and filters its trail bytes, Strokes
 * joins a count's two levels, and the two dictionaries pair each set with its letter or count.
 */
using System.Collections.Generic;
using System.Text;

namespace SortAndInitial
{
    public static partial class ChineseHelper
    {
        /// <summary>
        /// Each call's end code is the next call's start, and the end is excluded, so neighbouring
        /// sets share no code; IndexA00, for example, takes B0A1 through B0C4, 36 codes, all with
        /// trail bytes of A1 or more.
        /// </summary>
        static ChineseHelper()
        {
            // GB2312's level 1 is in pinyin order, so each letter's set is a range of its codes.
            Encoding gb2312 = Encoding.GetEncoding(936);
            IndexA00 = Codes(gb2312, 0xA1, 0xB0A1, 0xB0C5);
            // A range can cross rows: B0C5 to B2C1 keeps B0C5–B0FE (58), B1A1–B1FE (94) and
            // B2A1–B2C0 (32), 184 codes, because trails below A1 and the trail FF are skipped.
            IndexB01 = Codes(gb2312, 0xA1, 0xB0C5, 0xB2C1);
            IndexC02 = Codes(gb2312, 0xA1, 0xB2C1, 0xB4EE);
            IndexD03 = Codes(gb2312, 0xA1, 0xB4EE, 0xB6EA);
            IndexE04 = Codes(gb2312, 0xA1, 0xB6EA, 0xB7A2);
            IndexF05 = Codes(gb2312, 0xA1, 0xB7A2, 0xB8C1);
            IndexG06 = Codes(gb2312, 0xA1, 0xB8C1, 0xB9FE);
            IndexH07 = Codes(gb2312, 0xA1, 0xB9FE, 0xBBF7);
            IndexJ08 = Codes(gb2312, 0xA1, 0xBBF7, 0xBFA6);
            IndexK09 = Codes(gb2312, 0xA1, 0xBFA6, 0xC0AC);
            IndexL10 = Codes(gb2312, 0xA1, 0xC0AC, 0xC2E8);
            IndexM11 = Codes(gb2312, 0xA1, 0xC2E8, 0xC4C3);
            IndexN12 = Codes(gb2312, 0xA1, 0xC4C3, 0xC5B6);
            IndexO13 = Codes(gb2312, 0xA1, 0xC5B6, 0xC5BE);
            IndexP14 = Codes(gb2312, 0xA1, 0xC5BE, 0xC6DA);
            IndexQ15 = Codes(gb2312, 0xA1, 0xC6DA, 0xC8BB);
            IndexR16 = Codes(gb2312, 0xA1, 0xC8BB, 0xC8F6);
            IndexS17 = Codes(gb2312, 0xA1, 0xC8F6, 0xCBFA);
            IndexT18 = Codes(gb2312, 0xA1, 0xCBFA, 0xCDDA);
            IndexW19 = Codes(gb2312, 0xA1, 0xCDDA, 0xCEF4);
            IndexX20 = Codes(gb2312, 0xA1, 0xCEF4, 0xD1B9);
            IndexY21 = Codes(gb2312, 0xA1, 0xD1B9, 0xD4D1);
            // Codes from D7FA on fall in no letter set.
            IndexZ22 = Codes(gb2312, 0xA1, 0xD4D1, 0xD7FA);
            // HashSet does not override Equals, so these keys match only by reference, and a new
            // set with the same characters finds no entry; the 23 entries have no I, U or V.
            InitialCHSTable = new Dictionary<HashSet<char>, char>
            {
                { IndexA00, 'A' },
                { IndexB01, 'B' },
                { IndexC02, 'C' },
                { IndexD03, 'D' },
                { IndexE04, 'E' },
                { IndexF05, 'F' },
                { IndexG06, 'G' },
                { IndexH07, 'H' },
                { IndexJ08, 'J' },
                { IndexK09, 'K' },
                { IndexL10, 'L' },
                { IndexM11, 'M' },
                { IndexN12, 'N' },
                { IndexO13, 'O' },
                { IndexP14, 'P' },
                { IndexQ15, 'Q' },
                { IndexR16, 'R' },
                { IndexS17, 'S' },
                { IndexT18, 'T' },
                { IndexW19, 'W' },
                { IndexX20, 'X' },
                { IndexY21, 'Y' },
                { IndexZ22, 'Z' }
            };

            // Big5's two levels are each in stroke order, so each count's set is a range in each
            // level; 0, 0 is a level with no character of that count.
            Encoding big5 = Encoding.GetEncoding(950);
            // The 0, 0 pair makes an empty loop in Codes, so this set is only A440 and A441, two
            // characters.
            Index0100 = Strokes(big5, 0xA440, 0xA442, 0, 0);
            // A442–A453 gives 18 codes and C940–C944 gives 5, 23 in all.
            Index0201 = Strokes(big5, 0xA442, 0xA454, 0xC940, 0xC945);
            Index0302 = Strokes(big5, 0xA454, 0xA4A1, 0xC945, 0xC94D);
            Index0403 = Strokes(big5, 0xA4A1, 0xA4FE, 0xC94D, 0xC963);
            Index0504 = Strokes(big5, 0xA4FE, 0xA5E0, 0xC963, 0xC9AB);
            // Across rows, Big5 keeps trails 40–7E and A1–FE: A5E0–A5FE (31), A640–A67E (63) and
            // A6A1–A6E9 (73), plus the level-two run.
            Index0605 = Strokes(big5, 0xA5E0, 0xA6EA, 0xC9AB, 0xCA5A);
            Index0706 = Strokes(big5, 0xA6EA, 0xA8C3, 0xCA5A, 0xCBB1);
            Index0807 = Strokes(big5, 0xA8C3, 0xAB45, 0xCBB1, 0xCDDD);
            Index0908 = Strokes(big5, 0xAB45, 0xADBC, 0xCDDD, 0xD0C8);
            Index1009 = Strokes(big5, 0xADBC, 0xB0AE, 0xD0C8, 0xD44B);
            Index1110 = Strokes(big5, 0xB0AE, 0xB3C3, 0xD44B, 0xD851);
            Index1211 = Strokes(big5, 0xB3C3, 0xB6C3, 0xD851, 0xDCB1);
            Index1312 = Strokes(big5, 0xB6C3, 0xB9AC, 0xDCB1, 0xE0F0);
            Index1413 = Strokes(big5, 0xB9AC, 0xBBF5, 0xE0F0, 0xE4E6);
            Index1514 = Strokes(big5, 0xBBF5, 0xBEA7, 0xE4E6, 0xE8F4);
            Index1615 = Strokes(big5, 0xBEA7, 0xC075, 0xE8F4, 0xECB9);
            Index1716 = Strokes(big5, 0xC075, 0xC24F, 0xECB9, 0xEFB7);
            Index1817 = Strokes(big5, 0xC24F, 0xC35F, 0xEFB7, 0xF1EB);
            Index1918 = Strokes(big5, 0xC35F, 0xC455, 0xF1EB, 0xF3FD);
            Index2019 = Strokes(big5, 0xC455, 0xC4D7, 0xF3FD, 0xF5C0);
            Index2120 = Strokes(big5, 0xC4D7, 0xC56B, 0xF5C0, 0xF6D6);
            Index2221 = Strokes(big5, 0xC56B, 0xC5C8, 0xF6D6, 0xF7D0);
            Index2322 = Strokes(big5, 0xC5C8, 0xC5F1, 0xF7D0, 0xF8A5);
            Index2423 = Strokes(big5, 0xC5F1, 0xC655, 0xF8A5, 0xF8EE);
            Index2524 = Strokes(big5, 0xC655, 0xC665, 0xF8EE, 0xF96B);
            Index2625 = Strokes(big5, 0xC665, 0xC66C, 0xF96B, 0xF9A2);
            Index2726 = Strokes(big5, 0xC66C, 0xC676, 0xF9A2, 0xF9BA);
            Index2827 = Strokes(big5, 0xC676, 0xC679, 0xF9BA, 0xF9C6);
            Index2928 = Strokes(big5, 0xC679, 0xC67D, 0xF9C6, 0xF9CC);
            Index3029 = Strokes(big5, 0xC67D, 0xC67E, 0xF9CC, 0xF9D0);
            // No set is made for 31 strokes; this one, paired with 32, holds C67E, F9D0 and F9D1.
            Index3230 = Strokes(big5, 0xC67E, 0xC67F, 0xF9D0, 0xF9D2);
            Index3331 = Strokes(big5, 0, 0, 0xF9D2, 0xF9D3);
            Index3532 = Strokes(big5, 0, 0, 0xF9D3, 0xF9D4);
            Index3633 = Strokes(big5, 0, 0, 0xF9D4, 0xF9D5);
            // The set is the single code F9D5, paired with 48.
            Index4834 = Strokes(big5, 0, 0, 0xF9D5, 0xF9D6);
            // 35 entries; the counts 31, 34 and 37 to 47 have no key, and keys compare by
            // reference, as in InitialCHSTable.
            InitialCHTTable = new Dictionary<HashSet<char>, int>
            {
                { Index0100, 1 },
                { Index0201, 2 },
                { Index0302, 3 },
                { Index0403, 4 },
                { Index0504, 5 },
                { Index0605, 6 },
                { Index0706, 7 },
                { Index0807, 8 },
                { Index0908, 9 },
                { Index1009, 10 },
                { Index1110, 11 },
                { Index1211, 12 },
                { Index1312, 13 },
                { Index1413, 14 },
                { Index1514, 15 },
                { Index1615, 16 },
                { Index1716, 17 },
                { Index1817, 18 },
                { Index1918, 19 },
                { Index2019, 20 },
                { Index2120, 21 },
                { Index2221, 22 },
                { Index2322, 23 },
                { Index2423, 24 },
                { Index2524, 25 },
                { Index2625, 26 },
                { Index2726, 27 },
                { Index2827, 28 },
                { Index2928, 29 },
                { Index3029, 30 },
                { Index3230, 32 },
                { Index3331, 33 },
                { Index3532, 35 },
                { Index3633, 36 },
                { Index4834, 48 }
            };

            // Big5's order already counts each character as Taiwan does, so nothing is adjusted.
            IndexPlus1 = new HashSet<char>();
            // Both sets are made empty rather than left null, so reading them finds no characters.
            IndexPlus2 = new HashSet<char>();
        }

        /// <summary>
        /// The characters of the two-byte codes from first up to last, not including it, whose
        /// trail byte is one of the code page's: firstTrail to 7E (Big5 only) and A1 to FE.
        /// </summary>
        private static HashSet<char> Codes(Encoding encoding, int firstTrail, int first, int last)
        {
            var set = new HashSet<char>();
            // When first is not below last, as with 0, 0, the loop does not run and the set stays
            // empty.
            for (int code = first; code < last; code++)
            {
                // The low byte is the trail; code >> 8 below gives the lead.
                int trail = code & 0xFF;
                // With firstTrail A1 (GB2312), trails 40–7E fail the first test; with 40 (Big5)
                // they pass. In both cases, 7F–A0 and FF fail the other tests.
                if (trail >= firstTrail && trail <= 0xFE && (trail <= 0x7E || trail >= 0xA1))
                {
                    // Each kept code is decoded on its own as a lead and trail pair; UnionWith
                    // collapses any repeated character.
                    set.UnionWith(encoding.GetChars(new[] { (byte)(code >> 8), (byte)trail }));
                }
            }
            return set;
        }

        /// <summary>
        /// Joins a stroke count's run in Big5 level one with its run in level two, both filtered
        /// with trail bytes from 40; a 0, 0 pair adds nothing.
        /// </summary>
        private static HashSet<char> Strokes(Encoding big5, int first1, int last1, int first2, int last2)
        {
            HashSet<char> set = Codes(big5, 0x40, first1, last1);
            set.UnionWith(Codes(big5, 0x40, first2, last2));
            return set;
        }
    }
}
