using EvraFen.Data;
using System;

namespace EvraFen.Utilities
{
    /// <summary>
    /// Contains some extensions methods for handling interface ILimitedValidity items.
    /// </summary>
    public static class ILimitedValidityExtensions
    {
        /// <summary>
        /// Determines whether the item is valid at the given dateTime or, if
        /// not given, the item is valid for the current date.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="dateTime">The dateTime to check item validity for.</param>
        /// <returns>
        ///   <c>true</c> if the item is valid at the given date or the current date; otherwise <c>false</c>.
        /// </returns>
        public static bool IsValid(this ILimitedValidity item, DateTime? dateTime = null)
        {
            // Only the date parts are compared, so both ValidFrom and ValidTo count as valid for
            // the whole day.
            DateTime dateToCheck = dateTime?.Date ?? DateTime.Today;
            if (item.ValidFrom.Date <= dateToCheck)
            {
                if (item.ValidTo != null)
                {
                    // ValidTo is inclusive: an item that ends today is still valid today.
                    return item.ValidTo.Value.Date >= dateToCheck;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the item was valid at the given date or, if
        /// not given, the item is no longer valid for the current date.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="dateTime">The dateTime to check item validity for.</param>
        /// <returns>
        ///   <c>true</c> if the item is no longer valid at the given date or the current date; otherwise <c>false</c>.
        /// </returns>
        public static bool WasValid(this ILimitedValidity item, DateTime? dateTime = null)
        {
            DateTime dateToCheck = dateTime?.Date ?? DateTime.Today;
            if (item.ValidTo != null)
            {
                // True only when the end date is before the check date; with no end date an item
                // has never expired.
                return item.ValidTo.Value.Date < dateToCheck;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the item will be valid at the given date or, if
        /// not given, the item is not valid for the current date, but will be valid for a future date.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="dateTime">The dateTime to check item validity for.</param>
        /// <returns>
        ///   <c>true</c> if the item is not valid at the given date or the current date, but will be valid in the future; otherwise <c>false</c>.
        /// </returns>
        public static bool WillBeValid(this ILimitedValidity item, DateTime? dateTime = null)
        {
            DateTime dateToCheck = dateTime?.Date ?? DateTime.Today;
            // ValidTo is not looked at, so this is true for any item that has not started yet.
            return item.ValidFrom.Date > dateToCheck;
        }
    }
}
