/*
 * Holds a page's index, instance IDs and elements, plus a static helper that rewrites a string
 * character by character with an integer key.
 */
using System;
using System.Collections.Generic;

namespace TelnoTix
{
    public class Page
    {
        public int Index;
        public List<int> InstanceIDs = new List<int>();
        public List<PageElement> Elements = new List<PageElement>();

        public static string CreatuoeWriter(string v, int s)
        {
            var w = v.ToCharArray();
            for (int i = 0; i < w.Length; i++)
            {
                // XOR with s comes before subtracting 1421; for example 'A' (65) with s = 1500
                // gives 1437, then 16.
                w[i] = (char)((w[i] ^ s) - 1421);
            }

            return new string(w);
        }
    }
}
