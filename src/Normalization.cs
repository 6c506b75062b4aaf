using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Scales fitness columns linearly into 0..1 and back; both directions use the same min and max
    /// so a round trip restores the raw values up to floating point error.
    /// </summary>
    public static class Normalization
    {
        // function to normalize a list of values with respect to a specified min value and max value
        // normalization is required in cases where multiple fitness values are used, since each fitness could operate in a different numerical range (like 70-80. and another fitness like 0.2 to .9 etc)
        public static IList<double> normalizeValueList(IList<double> inputRawValueList, double minRawValue, double maxRawValue)
        {
            // The list is filled with zeros before the parallel loops so each worker only writes
            // by index; List<T> is not safe for concurrent Add.
            List<double> outputNormalizedList = new List<double>();
            double sameNumber = 0.0;
            int totalCount = 0;

            // check if input is valid
            if (inputRawValueList == null || inputRawValueList.Count < 1)
            {
                // Null or empty input gives a new empty list, never null.
                return outputNormalizedList;
            }

            // do normalization on the input raw value list
            totalCount = inputRawValueList.Count;
            outputNormalizedList.Capacity = totalCount;
            for (int i = 0; i < totalCount; ++i )
            {
                outputNormalizedList.Add(0.0);
            }

            // check if all the input values are the same
            if (maxRawValue == minRawValue)
            {
                // With max equal to min the formula would divide by zero, so every entry gets one
                // constant: 0 if the first raw value is 0, otherwise 1.
                if (inputRawValueList[0] == 0.0)
                {
                    sameNumber = 0.0;
                }
                else
                {
                    sameNumber = 1.0;
                }
                Parallel.For(0, totalCount, (x, loopState) =>
                {
                    outputNormalizedList[x] = sameNumber;
                });

                // return the list of same normalized values
                return outputNormalizedList;
            }

            // parallel loop
            Parallel.For(0, totalCount, (x, loopState) =>
            {
                // Values outside [min, max] are not clamped, so they map below 0 or above 1.
                // Example: min -5.5, max 15.0 sends 10.8 to 16.3 / 20.5, about 0.795.
                double numerator = inputRawValueList[x] - minRawValue;
                double denominator = maxRawValue - minRawValue;
                double normalizedNumber = numerator / denominator;
                outputNormalizedList[x] = normalizedNumber;
            });

            return outputNormalizedList;
        }

        // function to denormalize a list of values with respect to a specified min value and max value
        public static IList<double> denormalizeValueList(IList<double> inputNormalizedValueList, double minRawValue, double maxRawValue)
        {
            // This is the inverse of normalizeValueList: value * (max - min) + min. When max
            // equals min every output is min, so the constant 0 or 1 from the equal-range case
            // cannot be told apart afterwards.
            List<double> outputRawList = new List<double>();
            int totalCount = 0;

            if (inputNormalizedValueList == null || inputNormalizedValueList.Count < 1)
            {
                return outputRawList;
            }

            totalCount = inputNormalizedValueList.Count;
            outputRawList.Capacity = totalCount;
            for (int i = 0; i < totalCount; ++i)
            {
                outputRawList.Add(0.0);
            }

            // Each index is written by exactly one iteration, so no locking is needed.
            Parallel.For(0, totalCount, (x, loopState) =>
            {
                double rawNumber = inputNormalizedValueList[x] * (maxRawValue - minRawValue) + minRawValue;
                outputRawList[x] = rawNumber;
            });

            return outputRawList;
        }

        /// <summary>
        /// Round-trip check on three values. It only reads the results and asserts nothing.
        /// </summary>
        public static void testNormalizationFunction()
        {
            List<double> testList = new List<double>();
            List<double> testListNormalized = new List<double>();
            List<double> testListDenormalizedBack = new List<double>();
            double minValue = 0.0;
            double maxValue = 0.0;

            testList.Add(-5.5);
            testList.Add(10.8);
            testList.Add(15.0);

            if (testList != null && testList.Count > 0)
            {
                minValue = testList.Min();
                maxValue = testList.Max();
            }

            testListNormalized = (List<double>)Normalization.normalizeValueList(testList, minValue, maxValue);
            testListDenormalizedBack = (List<double>)Normalization.denormalizeValueList(testListNormalized, minValue, maxValue);


            foreach (double item in testList)
            {
                double x = item;
            }

            foreach (double item in testListNormalized)
            {
                double x = item;
            }

            foreach (double item in testListDenormalizedBack)
            {
                double x = item;
            }
        }


    }
}
