/*
 * Finds an initial letter or a stroke-group number for one character by testing which static
 * character sets contain it. GetInitialAlphabet scans the letter table and GetInitialStroke scans
 * the number table; both walk the dictionary keys in turn rather than hashing, because each key is
 * a whole set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SortAndInitial
{
    public static partial class ChineseHelper
    {
        private static HashSet<char> IndexA00;
        private static HashSet<char> IndexB01;
        private static HashSet<char> IndexC02;
        private static HashSet<char> IndexD03;
        private static HashSet<char> IndexE04;
        private static HashSet<char> IndexF05;
        private static HashSet<char> IndexG06;
        private static HashSet<char> IndexH07;
        private static HashSet<char> IndexJ08;
        private static HashSet<char> IndexK09;
        private static HashSet<char> IndexL10;
        private static HashSet<char> IndexM11;
        private static HashSet<char> IndexN12;
        private static HashSet<char> IndexO13;
        private static HashSet<char> IndexP14;
        private static HashSet<char> IndexQ15;
        private static HashSet<char> IndexR16;
        private static HashSet<char> IndexS17;
        private static HashSet<char> IndexT18;
        private static HashSet<char> IndexW19;
        private static HashSet<char> IndexX20;
        private static HashSet<char> IndexY21;
        private static HashSet<char> IndexZ22;

        /// <summary>
        /// Maps each letter set to its initial letter; a character in none of the sets has no
        /// letter.
        /// </summary>
        private static readonly Dictionary<HashSet<char>, char> InitialCHSTable;

        private static HashSet<char> Index0100;
        private static HashSet<char> Index0201;
        private static HashSet<char> Index0302;
        private static HashSet<char> Index0403;
        private static HashSet<char> Index0504;
        private static HashSet<char> Index0605;
        private static HashSet<char> Index0706;
        private static HashSet<char> Index0807;
        private static HashSet<char> Index0908;
        private static HashSet<char> Index1009;
        private static HashSet<char> Index1110;
        private static HashSet<char> Index1211;
        private static HashSet<char> Index1312;
        private static HashSet<char> Index1413;
        private static HashSet<char> Index1514;
        private static HashSet<char> Index1615;
        private static HashSet<char> Index1716;
        private static HashSet<char> Index1817;
        private static HashSet<char> Index1918;
        private static HashSet<char> Index2019;
        private static HashSet<char> Index2120;
        private static HashSet<char> Index2221;
        private static HashSet<char> Index2322;
        private static HashSet<char> Index2423;
        private static HashSet<char> Index2524;
        private static HashSet<char> Index2625;
        private static HashSet<char> Index2726;
        private static HashSet<char> Index2827;
        private static HashSet<char> Index2928;
        private static HashSet<char> Index3029;
        private static HashSet<char> Index3230;
        private static HashSet<char> Index3331;
        private static HashSet<char> Index3532;
        private static HashSet<char> Index3633;
        private static HashSet<char> Index4834;

        private static HashSet<char> IndexPlus1;
        private static HashSet<char> IndexPlus2;

        /// <summary>
        /// Maps each stroke set to a base number, which GetInitialStroke may raise by 1 or 2 using
        /// IndexPlus1 or IndexPlus2.
        /// </summary>
        private static readonly Dictionary<HashSet<char>, int> InitialCHTTable;

        public static char GetInitialAlphabet(char c)
        {
            // A space is what callers get when c is found in no letter set.
            char result = ' ';
            int matches = 0;
            foreach (var item in InitialCHSTable.Keys)
            {
                if (item.Contains(c))
                {
                    // A second hit means c sits in two letter sets, so '\0' marks it as ambiguous,
                    // unlike the space for not found.
                    if (matches > 0)
                    {
                        return '\0';
                    }

                    result = InitialCHSTable[item];
                    matches++;
                }
            }
            return result;
        }

        public static int GetInitialStroke(char c)
        {
            // The first set that holds c decides the result; overlaps between sets are not checked
            // here, so enumeration order settles them.
            foreach (var item in InitialCHTTable.Keys)
            {
                if (item.Contains(c))
                {
                    // Example: if c's set maps to 5 and c is in IndexPlus1, the result is 6.
                    // IndexPlus1 is tested first, so a character in both plus sets gets only 1
                    // added.
                    if (IndexPlus1.Contains(c))
                    {
                        return InitialCHTTable[item] + 1;
                    }

                    if (IndexPlus2.Contains(c))
                    {
                        return InitialCHTTable[item] + 2;
                    }

                    return InitialCHTTable[item];
                }
            }
            // -1 means no stroke set contains c.
            return -1;
        }
    }
}
