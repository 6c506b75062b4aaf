using System;
using System.Collections.Generic;
using System.Linq;

namespace Opossum2_0_Proto_A
{
    // class for hypervolume caclulations
    public static class Hypervolume
    {
        // build an objective volume
        public static IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> BuildObjectiveVolume(IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> input_pointsMultiple, int input_columnCount)
        {
            Dictionary<IList<decimal>, IList<double>> outputPoints = new Dictionary<IList<decimal>, IList<double>>();
            int listCount = 0;
            int itemCount = 0;
            double max_value = 0.0;
            double min_value = 0.0;
            double min_value_norm = 0.0;
            double max_value_norm = 0.0;
            int column_count = 0;
            List<double> splitFitnessList = new List<double>();
            List<double> maxList = new List<double>();
            List<double> minList = new List<double>();
            List<double> normalizedFitnessList = new List<double>();
            List<List<double>> normalizedFitnessListList = new List<List<double>>();
            List<double> normalizedMaxList = new List<double>();
            List<double> normalizedMinList = new List<double>();
            List<double> hypervolumeList = new List<double>();


            // Null or empty input returns an empty dictionary and appends nothing.
            if (input_pointsMultiple == null || input_pointsMultiple.Count() <= 0)
            {
                return outputPoints;
            }

            // create overall volume
            // calculate hypervolume
            // normalized List (ranging from 0 to 1 regardless of number range) itself will not do - since only the sum of terms in this normalized list will ensure proper selection 
            // for example [0 2.52]   and [0 5.05] should have same hyper volume but the normalized list will be perform badly if not added together


            // use normalized item multiplication with min/max values
            // calculate the limits from the input points (input columns)
            // build the volume with the same count as the number of fitness values
            column_count = input_columnCount;
            // Only the first input_columnCount fitness entries are used. Every value list needs at
            // least that many items or the indexing throws.
            listCount = column_count;

            // test data access
            foreach (var item in input_pointsMultiple)
            {
                foreach (var listItem in item.Value)
                {
                    double itest = listItem;
                }
            }

            // separate into lists
            for (int i = 0; i < listCount; ++i)
            {
                splitFitnessList.Clear();
                foreach (var item in input_pointsMultiple)
                {
                    splitFitnessList.Add(item.Value[i]);
                }

                // test data access
                foreach (var item in splitFitnessList)
                {
                    double itest = item;
                }

                // Min and max are per objective column across all points, used below as that
                // column's normalization range.
                max_value = splitFitnessList.Max();
                min_value = splitFitnessList.Min();
                maxList.Add(max_value);
                minList.Add(min_value);
            }

            // test data access
            foreach (var item in maxList)
            {
                double itest = item;
            }
            foreach (var item in minList)
            {
                double itest = item;
            }


            // calculate normalized list
            for (int i = 0; i < listCount; ++i)
            {
                splitFitnessList.Clear();
                foreach (var item in input_pointsMultiple)
                {
                    splitFitnessList.Add(item.Value[i]);
                }

                // test data access
                foreach (var item in splitFitnessList)
                {
                    double itest = item;
                }

                // ensure having non-zero counts
                if (splitFitnessList != null)
                {
                    itemCount = splitFitnessList.Count;
                }
                else
                {
                    itemCount = 0;
                }

                if (splitFitnessList != null && itemCount > 0)
                {
                    // Each column is normalized into 0..1, so objectives with different scales
                    // weigh the same in the product below.
                    normalizedFitnessList = (List<double>)Normalization.normalizeValueList(splitFitnessList, minList[i], maxList[i]);
                }

                // test data access
                foreach (var item in normalizedFitnessList)
                {
                    double itest = item;
                }

                // A new list is added per column because normalizeValueList returns a fresh list
                // each call.
                normalizedFitnessListList.Add(normalizedFitnessList);
            }

            // calculate limits of the normalized lists
            for (int i = 0; i < listCount; ++i)
            {
                if (normalizedFitnessListList[i] != null && normalizedFitnessListList[i].Count > 0)
                {
                    // After normalization the max is 1 unless the column is constant, in which
                    // case every entry is 0 or 1.
                    max_value_norm = normalizedFitnessListList[i].Max();
                    min_value_norm = normalizedFitnessListList[i].Min();

                    normalizedMaxList.Add(max_value_norm);
                    normalizedMinList.Add(min_value_norm);
                }
            }

            // test data access
            for (int i = 0; i < listCount; ++i)
            {
                foreach (var item in normalizedMaxList)
                {
                    double itest = item;
                }
                foreach (var item in normalizedMinList)
                {
                    double itest = item;
                }
            }

            // calculate hypervolume by multiplying these (product of the distances to the normalized maximum for each point)
            int pCounter = 0;
            foreach (var inputPoint in input_pointsMultiple)
            {
                // The product starts at 1 because it multiplies. Each factor is the distance below
                // the column's normalized max, so a point at the max of any column gets 0.
                // Example: normalized (0.2, 0.5) with maxima 1 gives 0.8 * 0.5 = 0.4.
                double hypervolume = 1.0; // setting as sum leads to sum of 0 always

                for (int i = 0; i < listCount; ++i)
                {
                    // pCounter matches the enumeration order used to build the columns, so the
                    // source must enumerate in the same order each time.
                    hypervolume *= (normalizedMaxList[i] - normalizedFitnessListList[i][pCounter]);
                }

                hypervolumeList.Add(hypervolume);
                pCounter++;
            }

            // reset counter
            pCounter = 0;

            // attach to individual lists with input points
            foreach (var inputPoint in input_pointsMultiple)
            {
                // This appends to the caller's own value list, so the input is changed in place;
                // pass a copy from deepCopyMultipleObjective to keep the original.
                inputPoint.Value.Add(hypervolumeList[pCounter]); // adding as new item per iteration
                // Each call adds one more column; calling it twice without RemoveObjectiveVolume
                // leaves two appended values.
                outputPoints.Add(inputPoint.Key, inputPoint.Value);
                pCounter++;
            }

            return outputPoints;
        }

        // remove an objective volume
        public static IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> RemoveObjectiveVolume(IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> input_pointsMultiple, int input_columnCount)
        {
            Dictionary<IList<decimal>, IList<double>> outputPoints = new Dictionary<IList<decimal>, IList<double>>();
            int totalColumns = 0;
            int columnCounter = 0;
            int totalColumnsToErase = 0;
            int listCounter = 0;


            // check if having null input
            if (input_pointsMultiple == null || input_pointsMultiple.Count() <= 0)
            {
                return outputPoints;
            }

            // calculate total number of columns in 1 instance (check if 1 more than specified input_columnCount)
            totalColumns = input_pointsMultiple.ElementAt(0).Value.Count();

            // calculate that number of columns to erase
            columnCounter = input_columnCount;

            // calculate columns to erase
            totalColumnsToErase = totalColumns - columnCounter;

            // erase those many columns from the input
            foreach (var item in input_pointsMultiple)
            {
                for (int i = 0; i < totalColumnsToErase; ++i)
                {
                    try
                    {
                        // Removal happens in place from the end, reversing the appends made by
                        // BuildObjectiveVolume; a failure on a shorter list is caught and that
                        // point stays as it is.
                        item.Value.RemoveAt(item.Value.Count - 1); // erase from end which is the hypervolumne (assigned at end in BuildVolume function
                    }
                    catch (Exception ex)
                    {
                        ICollection<double> valueTest = item.Value;
                        foreach (var valueTestItem in valueTest)
                        {
                            double itest = valueTestItem;
                        }
                    }
                }

                outputPoints.Add(item.Key, item.Value);
                listCounter++;
            }

            return outputPoints;
        }
    }
}
