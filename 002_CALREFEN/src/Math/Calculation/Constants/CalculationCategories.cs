/*
 * String constants that name calculation categories; each one carries a Display Order for sorting.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CALREFEN.Math.Calculation.Constants
{
    /// <summary>
    /// Categories of calculations.
    /// </summary>
    public static class CalculationCategories
    {
        [Display(Order = 2)]
        public const string Film = "Film";

        [Display(Order = 3)]
        public const string Norm = "Norm";

        [Display(Order = 100)]
        public const string Other = "Other";

        /// <summary>
        /// Prediction has the lowest Order, so it sorts ahead of Film, Norm and Spectral even
        /// though it is declared after them.
        /// </summary>
        [Display(Order = 1)]
        public const string Prediction = "Prediction";

        [Display(Order = 4)]
        public const string Spectral = "Spectral";
    }
}
