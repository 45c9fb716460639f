/*
 * Computes descriptive statistics and process-capability indexes for a list of numbers. Callers
 * add values with AddValue, may set a subgroup count with SetNumberOfSubgroups and the limits with
 * SetLimits, then call Calculate or CalculateBasicOnly and read the results from the properties.
 * CalculateBasicStats works on the whole list and fills Mean, Range, Sigma, Maximum and Minimum,
 * from which Cm and Cmk are derived. CalculateSigmaHatAndMeanOfMeans splits the list into equal
 * consecutive subgroups, averages their means and ranges, and divides the mean range by an entry
 * of D2_CONSTANTS to get the spread behind Cp and Cpk. Every stored value and result is rounded to
 * STATS_DECIMAL_PLACES.
 */
using System;
using System.Collections.Generic;

namespace Velnotix.ExcelExport
{
    /// <summary>
    /// Subgroups are consecutive runs of values in insertion order, so the order in which AddValue
    /// is called decides which values share a subgroup.
    /// </summary>
    class Stats
    {
        /// <summary>
        /// Holds every value after rounding to three decimals. Clear is the only method that
        /// removes values.
        /// </summary>
        private List<double> M_sngValues = new List<double>();

        #region Stats Parameters
        #region Basic Stats
        public int Count
        {
            get
            {
                return M_sngValues.Count;
            }
        }

        /// <summary>
        /// Mean, Range, Sigma, Maximum and Minimum keep their last computed values until the next
        /// calculation or Clear. On an empty list Maximum and Minimum are not reassigned.
        /// </summary>
        public double Mean { get; private set; }

        public double Range { get; private set; }

        /// <summary>
        /// Sample standard deviation of all values, with n - 1 in the divisor. It stays 0 when
        /// there is only one value.
        /// </summary>
        public double Sigma { get; private set; }

        public double Maximum { get; private set; }

        public double Minimum { get; private set; }
        #endregion

        #region Indexes
        /// <summary>
        /// Cp and Cpk use the subgroup-based M_sngSigmaHat and M_sngMeanOfMeans. Cm and Cmk use the
        /// overall Sigma and Mean.
        /// </summary>
        public double Cp { get; private set; }

        public double Cpk { get; private set; }

        public double Cm { get; private set; }

        public double Cmk { get; private set; }
        #endregion

        /// <summary>
        /// Clear does not reset the limits, so they carry over to the next data set until SetLimits
        /// is called again.
        /// </summary>
        public double UpperLimit { get; private set; }

        public double LowerLimit { get; private set; }
        #endregion
        #region Private Variables
        /// <summary>
        /// Snapshot of the value count taken by CalculateBasicStats. CalculateMeanAndRange clamps
        /// its end index against this snapshot, not against the live list.
        /// </summary>
        private int M_intNumberOfValues;
        public const byte MINIMUM_VALUES_REQUIRED_FOR_CP_CPK = 4;
        public const byte CP_CM_MULTILIER = 6;
        public const byte CPK_CMK_MULTILIER = 3;
        public const byte STATS_DECIMAL_PLACES = 3;

        #region Subgroup Criteria
        /// <summary>
        /// Set by integer division of the value count by the subgroup count. For example, 10 values
        /// in 3 subgroups gives 3 per subgroup, and the tenth value falls in no subgroup.
        /// </summary>
        private int M_intValuesPerSubgroup;
        private int M_intNumberOfSubgroups;
        #endregion
        #region Sigma_Hat Calculation Arguments
        private double M_sngMeanOfMeans;
        private double M_sngSigmaHat;
        #endregion
        #region D2 Constants
        /// <summary>
        /// Indexed by subgroup size, for example entry 5 is 2.3259. Entries 0 and 1 are both 1, and
        /// sizes above 50 use the last entry.
        /// </summary>
        private List<double> D2_CONSTANTS = new List<double>();
        private const Double D2_CONSTANT_00 = 1;
        private const Double D2_CONSTANT_01 = 1;
        private const double D2_CONSTANT_02 = 1.1284;
        private const double D2_CONSTANT_03 = 1.6926;
        private const Double D2_CONSTANT_04 = 2.0588;
        private const Double D2_CONSTANT_05 = 2.3259;
        private const Double D2_CONSTANT_06 = 2.5344;
        private const Double D2_CONSTANT_07 = 2.7044;
        private const Double D2_CONSTANT_08 = 2.8472;
        private const Double D2_CONSTANT_09 = 2.9700;
        private const Double D2_CONSTANT_10 = 3.0775;
        private const Double D2_CONSTANT_11 = 3.1729;
        private const Double D2_CONSTANT_12 = 3.2585;
        private const Double D2_CONSTANT_13 = 3.3360;
        private const Double D2_CONSTANT_14 = 3.4068;
        private const Double D2_CONSTANT_15 = 3.4718;
        private const Double D2_CONSTANT_16 = 3.5320;
        private const Double D2_CONSTANT_17 = 3.5879;
        private const Double D2_CONSTANT_18 = 3.6401;
        private const Double D2_CONSTANT_19 = 3.6890;
        private const Double D2_CONSTANT_20 = 3.7350;
        private const Double D2_CONSTANT_21 = 3.7783;
        private const Double D2_CONSTANT_22 = 3.8194;
        private const Double D2_CONSTANT_23 = 3.8583;
        private const Double D2_CONSTANT_24 = 3.8953;
        private const Double D2_CONSTANT_25 = 3.9306;
        private const Double D2_CONSTANT_26 = 3.9643;
        private const Double D2_CONSTANT_27 = 3.9965;
        private const Double D2_CONSTANT_28 = 4.0274;
        private const Double D2_CONSTANT_29 = 4.0570;
        private const Double D2_CONSTANT_30 = 4.0855;
        private const Double D2_CONSTANT_31 = 4.1129;
        private const Double D2_CONSTANT_32 = 4.1393;
        private const Double D2_CONSTANT_33 = 4.1648;
        private const Double D2_CONSTANT_34 = 4.1894;
        private const Double D2_CONSTANT_35 = 4.2132;
        private const Double D2_CONSTANT_36 = 4.2362;
        private const Double D2_CONSTANT_37 = 4.2586;
        private const Double D2_CONSTANT_38 = 4.2802;
        private const Double D2_CONSTANT_39 = 4.3012;
        private const Double D2_CONSTANT_40 = 4.3216;
        private const Double D2_CONSTANT_41 = 4.3414;
        private const Double D2_CONSTANT_42 = 4.3606;
        private const Double D2_CONSTANT_43 = 4.3794;
        private const Double D2_CONSTANT_44 = 4.3976;
        private const Double D2_CONSTANT_45 = 4.4154;
        private const Double D2_CONSTANT_46 = 4.4328;
        private const Double D2_CONSTANT_47 = 4.4497;
        private const Double D2_CONSTANT_48 = 4.4662;
        private const Double D2_CONSTANT_49 = 4.4824;
        private const Double D2_CONSTANT_50 = 4.4981;
        #endregion
        #endregion
        #region Constructor
        public Stats()
        {
            // Clear runs first so that M_intNumberOfSubgroups is 1 before any AddValue divides by
            // it.
            Clear();
            D2_CONSTANTS = new List<double>
            {
                D2_CONSTANT_00, D2_CONSTANT_01, D2_CONSTANT_02, D2_CONSTANT_03, D2_CONSTANT_04, D2_CONSTANT_05, D2_CONSTANT_06, D2_CONSTANT_07, D2_CONSTANT_08,
                D2_CONSTANT_09, D2_CONSTANT_10, D2_CONSTANT_11, D2_CONSTANT_12, D2_CONSTANT_13, D2_CONSTANT_14, D2_CONSTANT_15, D2_CONSTANT_16, D2_CONSTANT_17, D2_CONSTANT_18,
                D2_CONSTANT_19, D2_CONSTANT_20, D2_CONSTANT_21, D2_CONSTANT_22, D2_CONSTANT_23, D2_CONSTANT_24, D2_CONSTANT_25, D2_CONSTANT_26, D2_CONSTANT_27, D2_CONSTANT_28,
                D2_CONSTANT_29, D2_CONSTANT_30, D2_CONSTANT_31, D2_CONSTANT_32, D2_CONSTANT_33, D2_CONSTANT_34, D2_CONSTANT_35, D2_CONSTANT_36, D2_CONSTANT_37, D2_CONSTANT_38,
                D2_CONSTANT_39, D2_CONSTANT_40, D2_CONSTANT_41, D2_CONSTANT_42, D2_CONSTANT_43, D2_CONSTANT_44, D2_CONSTANT_45, D2_CONSTANT_46, D2_CONSTANT_47, D2_CONSTANT_48,
                D2_CONSTANT_49, D2_CONSTANT_50
            };
        }
        #endregion
        #region Public Member Functions
        /// <summary>Clears the Stats object.</summary>
        public void Clear()
        {
            M_intNumberOfValues = 0;
            M_sngValues.Clear();
            // One subgroup by default, which makes the whole list a single subgroup.
            M_intNumberOfSubgroups = 1;
            Mean = 0;
            Range = 0;
            Sigma = 0;
            Maximum = 0;
            Minimum = 0;
            Cp = 0;
            Cpk = 0;
            Cm = 0;
            Cmk = 0;
            M_sngMeanOfMeans = 0;
            M_sngSigmaHat = 0;
        }
        /// <summary>Adds a value to the Stats engine.</summary>
        public void AddValue(double P_sngValue)
        {
            // Rounding at insertion means every later sum and comparison works on the
            // three-decimal values.
            M_sngValues.Add(Math.Round(P_sngValue, STATS_DECIMAL_PLACES));
            // Recomputed on every add, so SetNumberOfSubgroups and AddValue can be called in
            // either order.
            M_intValuesPerSubgroup = M_sngValues.Count / M_intNumberOfSubgroups;
        }
        /// <summary>Sets the number of subgroups.</summary>
        public void SetNumberOfSubgroups(int P_intNumberOfSubgroups)
        {
            // Zero or negative counts are ignored and the previous subgroup count is kept.
            if (P_intNumberOfSubgroups > 0)
            {
                M_intNumberOfSubgroups = P_intNumberOfSubgroups;
                M_intValuesPerSubgroup = M_sngValues.Count / M_intNumberOfSubgroups;
            }
        }
        /// <summary>Sets the Upper Limit (USL) and Lower Limit (LSL).</summary>
        /// <param name="P_objLowerLimit">The Lower Limit (LSL).</param>
        /// <param name="P_objUpperLimit">The Upper Limit (USL).</param>
        public void SetLimits(object P_objLowerLimit, object P_objUpperLimit)
        {
            if (P_objLowerLimit == null)
                P_objLowerLimit = 0;
            if (P_objUpperLimit == null)
                P_objUpperLimit = 0;
            // A null limit becomes 0. Any other object goes through ToString and double.Parse,
            // which throws if the text is not a number.
            UpperLimit = double.Parse(P_objUpperLimit.ToString());
            LowerLimit = double.Parse(P_objLowerLimit.ToString());
            UpperLimit = Math.Round(UpperLimit, STATS_DECIMAL_PLACES);
            LowerLimit = Math.Round(LowerLimit, STATS_DECIMAL_PLACES);
        }
        /// <summary>Calculates only the Mean and Sigma.</summary>
        public void CalculateBasicOnly()
        {
            // With no values the end index is -1, so CalculateBasicStats returns early and leaves
            // the statistics at 0.
            CalculateBasicStats(0, M_sngValues.Count - 1);
        }
        /// <summary>Calculates the Mean, Sigma, Cp, and Cpk values.</summary>
        public void Calculate()
        {
            CalculateBasicStats(0, M_sngValues.Count - 1);
            // Below four values, or with zero spread, Cm and Cmk are not reassigned and keep their
            // earlier values.
            if ((M_intNumberOfValues >= MINIMUM_VALUES_REQUIRED_FOR_CP_CPK) && (Sigma > 0))
            {
                // Example: limits 4 and 10 with Sigma 0.5 give Cm = 6 / (6 × 0.5) = 2.0.
                Cm = ((UpperLimit - LowerLimit) / (CP_CM_MULTILIER * Sigma));
                Cm = Math.Round(Cm, STATS_DECIMAL_PLACES);
                double P1 = (UpperLimit - Mean) / (CPK_CMK_MULTILIER * Sigma);
                double P2 = (Mean - LowerLimit) / (CPK_CMK_MULTILIER * Sigma);
                // The smaller side wins. With Mean 8, P1 = 2 / 1.5 = 1.333 and P2 = 4 / 1.5 =
                // 2.667, so Cmk = 1.333.
                Cmk = (P1 < P2) ? (P1) : (P2);
                Cmk = Math.Round(Cmk, STATS_DECIMAL_PLACES);
            }
            // This must follow CalculateBasicStats, because it reads M_intNumberOfValues and falls
            // back to this.Range, both set there.
            CalculateSigmaHatAndMeanOfMeans();
            if ((M_intNumberOfValues >= MINIMUM_VALUES_REQUIRED_FOR_CP_CPK) && (M_sngSigmaHat > 0))
            {
                // Same formulas as Cm and Cmk, with sigma-hat in place of Sigma and the mean of
                // subgroup means in place of Mean.
                Cp = ((UpperLimit - LowerLimit) / (CP_CM_MULTILIER * M_sngSigmaHat));
                Cp = Math.Round(Cp, STATS_DECIMAL_PLACES);
                double P1 = (UpperLimit - M_sngMeanOfMeans) / (CPK_CMK_MULTILIER * M_sngSigmaHat);
                double P2 = (M_sngMeanOfMeans - LowerLimit) / (CPK_CMK_MULTILIER * M_sngSigmaHat);
                Cpk = (P1 < P2) ? (P1) : (P2);
                Cpk = Math.Round(Cpk, STATS_DECIMAL_PLACES);
            }
        }
        #endregion
        #region Private Member Functions
        /// <summary>Calculates the basic statistic values.</summary>
        /// <param name="P_intStartValue">The index of the first value in the subgroup.</param>
        /// <param name="P_intEndValue">The index of the last value in the subgroup.</param>
        private void CalculateBasicStats(int P_intStartValue, int P_intEndValue)
        {
            double sum = 0.0;
            double SumOfSquares = 0.0;
            double maxValue = double.MinValue;
            double minValue = double.MaxValue;
            // The count is refreshed before the range checks so that the clamp below and later
            // CalculateMeanAndRange calls see the current size.
            M_intNumberOfValues = M_sngValues.Count;
            Mean = 0;
            Range = 0;
            Sigma = 0;
            if (P_intStartValue < 0)
                return;
            // An end index past the list is clamped to the last value. An empty or reversed range
            // returns with Mean, Range and Sigma left at 0.
            if (P_intEndValue >= M_intNumberOfValues)
                P_intEndValue = M_intNumberOfValues - 1;
            if (P_intEndValue < P_intStartValue)
                return;
            for (int i = P_intStartValue; i <= P_intEndValue; i++)
            {
                sum += M_sngValues[i];
                SumOfSquares += (M_sngValues[i] * M_sngValues[i]);
                if (M_sngValues[i] > maxValue)
                {
                    maxValue = M_sngValues[i];
                }
                if (M_sngValues[i] < minValue)
                {
                    minValue = M_sngValues[i];
                }
            }
            // The divisor is the number of values in the index range, inclusive at both ends.
            Mean = sum / (P_intEndValue - P_intStartValue + 1);
            Mean = Math.Round(Mean, STATS_DECIMAL_PLACES);
            Range = maxValue - minValue;
            Range = Math.Round(Range, STATS_DECIMAL_PLACES);
            if (M_intNumberOfValues > 1)
            {
                // Computes the sample variance from running sums. For values 1, 2, 3: sum 6 and
                // sum of squares 14 give (14 - 36 / 3) / 2 = 1, so Sigma = 1.
                Sigma = Math.Sqrt((SumOfSquares - ((sum * sum) / (P_intEndValue - P_intStartValue + 1))) / ((P_intEndValue - P_intStartValue)));
                Sigma = Math.Round(Sigma, STATS_DECIMAL_PLACES);
            }
            // These are set from the three-decimal stored values and are not rounded again.
            Maximum = maxValue;
            Minimum = minValue;
        }
        /// <summary>Calculates the Mean and Range values.</summary>
        /// <param name="P_intStartValue">The index of the first value in the subgroup.</param>
        /// <param name="P_intEndValue">The index of the last value in the subgroup.</param>
        /// <param name="P_sngMean">Mean value that gets updated.</param>
        /// <param name="P_sngRange">Range values that gets updated.</param>
        private void CalculateMeanAndRange(int P_intStartValue, int P_intEndValue, ref double P_sngMean, ref double P_sngRange)
        {
            double sum = 0.0;
            double SumOfSquares = 0.0;
            double maxValue = double.MinValue;
            double minValue = double.MaxValue;
            // When either early return is taken, the ref arguments keep whatever the caller passed
            // in, which here is the previous subgroup's result.
            if (P_intStartValue < 0)
                return;
            if (P_intEndValue >= M_intNumberOfValues)
                P_intEndValue = M_intNumberOfValues - 1;
            if (P_intEndValue < P_intStartValue)
                return;
            for (int i = P_intStartValue; i <= P_intEndValue; i++)
            {
                sum += M_sngValues[i];
                SumOfSquares += (M_sngValues[i] * M_sngValues[i]);
                if (M_sngValues[i] > maxValue)
                {
                    maxValue = M_sngValues[i];
                }
                if (M_sngValues[i] < minValue)
                {
                    minValue = M_sngValues[i];
                }
            }
            // Same mean and range logic as CalculateBasicStats, but the results go to the caller's
            // variables instead of the properties, and no sigma is computed.
            P_sngMean = sum / (P_intEndValue - P_intStartValue + 1);
            P_sngMean = Math.Round(P_sngMean, STATS_DECIMAL_PLACES);
            P_sngRange = maxValue - minValue;
            P_sngRange = Math.Round(P_sngRange, STATS_DECIMAL_PLACES);
        }
        /// <summary>Calculates the sigmaHat and mean of means.</summary>
        private void CalculateSigmaHatAndMeanOfMeans()
        {
            int StartIndex;
            int EndIndex;
            double TotalMean = 0, TotalRange = 0, MeanOfRanges = 0;
            int i = 0;
            // These locals hide the Mean and Range properties. The property is reached
            // below through this.Range.
            double Mean = 0, Range = 0;
            while (i < M_intNumberOfSubgroups)
            {
                // Example: with 5 values per subgroup, subgroup 2 covers indexes 10 to 14.
                StartIndex = i * M_intValuesPerSubgroup;
                EndIndex = StartIndex + (M_intValuesPerSubgroup - 1);
                CalculateMeanAndRange(StartIndex, EndIndex, ref Mean, ref Range);
                TotalMean += Mean;
                TotalRange += Range;
                i += 1;
            }
            M_sngMeanOfMeans = TotalMean / M_intNumberOfSubgroups;
            MeanOfRanges = TotalRange / M_intNumberOfSubgroups;
            // When every subgroup range is 0, for example with one value per subgroup, the overall
            // range from CalculateBasicStats is used instead.
            if (MeanOfRanges == 0)
                MeanOfRanges = this.Range;
            int d2index = M_intValuesPerSubgroup;
            // Subgroups of one value select the d2 entry by subgroup count instead. Example: 4
            // values in 4 subgroups uses entry 4, 2.0588.
            if (d2index == 1)
                d2index = M_intNumberOfSubgroups;
            // Clamps to entry 50 so large subgroups never index past the table.
            if (d2index >= D2_CONSTANTS.Count)
            {
                d2index = D2_CONSTANTS.Count - 1;
            }
            // Example: a mean range of 2.3259 with 5 values per subgroup gives sigma-hat 1.0. This
            // value is not rounded.
            M_sngSigmaHat = (MeanOfRanges / D2_CONSTANTS[d2index]);
        }
        #endregion
    }
}
