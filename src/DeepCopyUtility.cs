using System;
using System.Collections.Generic;
using System.Linq;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Copies point sets keyed by parameter lists. Lookup in the output uses reference equality on
    /// new key lists, so a caller cannot find entries with their own key instances.
    /// </summary>
    public static class DeepCopyUtility
    {
        // simpler method to do a deep copy (returning a similar re-arranged dictionary but not modifying the input dictionary)
        public static IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> deepCopySingleObjective(IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> sourceDictionary)
        {
            // Entries are rebuilt in source order, so positional access on the result matches the
            // source.
            Dictionary<IList<decimal>, IList<double>> outputDictionary = new Dictionary<IList<decimal>, IList<double>>();

            if (sourceDictionary == null || sourceDictionary.Count() < 1)
            {
                return outputDictionary;
            }

            try
            {
                // ElementAt and Count() inside the loop re-enumerate the source on each pass, so
                // cost grows quadratically for sources that are not lists.
                for (int i = 0; i < sourceDictionary.Count(); ++i)
                {
                    List<decimal> sourceInputList = new List<decimal>(sourceDictionary.ElementAt(i).Key);
                    // The value list is copied too, so changing a fitness list of the copy, for
                    // example by BuildObjectiveVolume, leaves the source untouched.
                    IList<double> sourceOutputList = new List<double>(sourceDictionary.ElementAt(i).Value);

                    // Any exception, such as a duplicate key, is swallowed and the entries added
                    // so far are returned.
                    outputDictionary.Add(sourceInputList, sourceOutputList);
                }
            }
            catch (Exception ex)
            {
            }

            return outputDictionary;
        }

        // same method as the above one but works when there are more than 1 fitness (objectives)
        public static IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> deepCopyMultipleObjective(IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> sourceDictionary)
        {
            List<decimal> sourceInputList = new List<decimal>();
            List<double> sourceOutputList = new List<double>();

            Dictionary<IList<decimal>, IList<double>> outputDictionary = new Dictionary<IList<decimal>, IList<double>>();
            if (sourceDictionary == null || sourceDictionary.Count() < 1)
            {
                return outputDictionary;
            }

            try
            {
                for (int i = 0; i < sourceDictionary.Count(); ++i)
                {
                    // Both keys and values get new lists here, so later appends or removals on the
                    // copy leave the source untouched.
                    sourceInputList = new List<decimal>(sourceDictionary.ElementAt(i).Key);
                    sourceOutputList = new List<double>(sourceDictionary.ElementAt(i).Value);

                    outputDictionary.Add(sourceInputList, sourceOutputList);
                }
            }
            catch (Exception ex)
            {
            }

            return outputDictionary;
        }
    }
}
