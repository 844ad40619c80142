// Stand-in for the I2 Localization asset: no terms are loaded, so lookups find nothing and Localize only keeps its term.
using UnityEngine;

namespace I2.Loc
{
    public class TermData
    {
        public string Term;
    }

    public static class LocalizationManager
    {
        public static TermData GetTermData(string term) => null;
    }

    public class Localize : MonoBehaviour
    {
        public string Term { get; set; }

        public void SetTerm(string term) => Term = term;
    }
}
