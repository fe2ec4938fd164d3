/*
 * Checks strings against fixed SAP number formats and hands out those patterns and their German
 * descriptions, for example for input checks and hints. Each format has a precompiled anchored
 * regex with a description string kept beside it. The Is methods test one format,
 * ParseCustomerOrder splits a customer order into number and position, and the Get methods return
 * pattern or description text. All state is static and read-only.
 */
using System;
using System.Text.RegularExpressions;

namespace EvraFen.Utilities
{
    public static class SapNumberHelper
    {
        /// <summary>
        /// Every pattern is anchored with ^ and $, so only whole strings match: "1261234567" is an
        /// account, "12612345678" is not.
        /// </summary>
        private static readonly Regex AccountRegex = new Regex("^126\\d{7}$");
        private static readonly Regex OrderRegex = new Regex("^10[3568]\\d{7}$");
        private static readonly Regex ProductionOrderRegex = new Regex("^211\\d{9}$");
        /// <summary>
        /// CustomerOrderRegex below repeats these alternatives and adds a dash and a position of 1
        /// to 3 digits.
        /// </summary>
        private static readonly Regex CustomerOrderWithoutPositionRegex = new Regex("^((00[36]\\d{7})|(515\\d{7})|([ADQV]\\d{9})|(MAC\\d{7}))$");
        private static readonly Regex CustomerOrderPositionRegex = new Regex("^(\\d{1,3})$");
        private static readonly Regex CustomerOrderRegex = new Regex("^((00[36]\\d{7})|(515\\d{7})|([ADQV]\\d{9})|(MAC\\d{7}))-(\\d{1,3})$");
        /// <summary>
        /// "JA-123456" and "JC-123456-001-002" match, but five or more 3-digit groups do not.
        /// </summary>
        private static readonly Regex PspElementRegex = new Regex("^J[A-C]-\\d{6}(-\\d{3}){0,4}$");

        /// <summary>
        /// Each description restates the pattern of the same name as German user text, so it must
        /// change with that pattern.
        /// </summary>
        private static readonly string AccountRegexDescription = "10-stellig, beginnend mit 126";
        private static readonly string OrderRegexDescription = "10-stellig, beginnend mit 103, 105, 106 oder 108";
        private static readonly string ProductionOrderRegexDescription = "12-stellig, beginnend mit 211";
        private static readonly string CustomerOrderWithoutPositionRegexDescription = "10-stellig, beginnend mit 003, 006, 515, A, D, Q, V oder MAC";
        private static readonly string CustomerOrderPositionRegexDescription = "1-3-stellige Positionsnummer";
        private static readonly string CustomerOrderRegexDescription = "10-stellig, beginnend mit 003, 006, 515, A, D, Q, V oder MAC, gefolgt von 1-3-stelliger Positionsnummer";
        private static readonly string PspElementRegexDescription = "JA, JB oder JC, gefolgt von einer Gruppe zu 6 Ziffern, gefolgt von 0-4 Gruppen zu je 3 Ziffern";

        public static bool IsAccount(string sapNumber)
        {
            // Null or empty input returns false before the regex runs, and the other Is methods
            // follow the same rule.
            return !string.IsNullOrEmpty(sapNumber) && AccountRegex.IsMatch(sapNumber);
        }

        public static bool IsOrder(string sapNumber)
        {
            return !string.IsNullOrEmpty(sapNumber) && OrderRegex.IsMatch(sapNumber);
        }

        public static bool IsProductionOrder(string sapNumber)
        {
            return !string.IsNullOrEmpty(sapNumber) && ProductionOrderRegex.IsMatch(sapNumber);
        }

        public static bool IsCustomerOrder(string sapNumber)
        {
            return !string.IsNullOrEmpty(sapNumber) && CustomerOrderRegex.IsMatch(sapNumber);
        }

        public static bool IsPspElement(string sapNumber)
        {
            return !string.IsNullOrEmpty(sapNumber) && PspElementRegex.IsMatch(sapNumber);
        }

        public static (string orderNumber, string orderPosition) ParseCustomerOrder(string sapNumber)
        {
            var matches = CustomerOrderRegex.Matches(sapNumber);
            // A string that does not match throws instead of returning false, so IsCustomerOrder
            // is the check to use first.
            if (matches.Count == 0)
            {
                throw new ArgumentException("Invalid SAP number format.");
            }

            var match = matches[0];
            // Group 1 is the whole order number alternation, groups 2 to 5 are its inner
            // alternatives and group 6 is the position: "0031234567-12" gives ("0031234567",
            // "12").
            string orderNumber = match.Groups[1].Value;
            string orderPosition = match.Groups[6].Value;
            return (orderNumber, orderPosition);
        }

        /// <summary>
        /// Get a common regex for all possible input formats.
        /// </summary>
        /// <returns></returns>
        public static string GetSapNumberRegex()
        {
            // Joins the five pattern texts with |. Each alternative keeps its own anchors, so the
            // result matches a whole string in any one format. Customer orders appear here without
            // a position.
            return string.Format(
                "{0}|{1}|{2}|{3}|{4}",
                AccountRegex,
                OrderRegex,
                ProductionOrderRegex,
                CustomerOrderWithoutPositionRegex,
                PspElementRegex);
        }

        /// <summary>
        /// Get a regex for customer orders without position number.
        /// </summary>
        /// <returns></returns>
        public static string GetCustomerOrderWithoutPositionRegex()
        {
            return CustomerOrderWithoutPositionRegex.ToString();
        }

        /// <summary>
        /// Get a regex for customer order positions numbers only.
        /// </summary>
        /// <returns></returns>
        public static string GetCustomerOrderPositionRegex()
        {
            return CustomerOrderPositionRegex.ToString();
        }

        /// <summary>
        /// Get a common regex description for all possible input formats.
        /// </summary>
        /// <returns></returns>
        public static string GetSapNumberRegexDescription()
        {
            // Lists the same five formats in the same order as GetSapNumberRegex, so the two must
            // be changed together.
            return $"Kostenstelle: {AccountRegexDescription} / Auftrag: {OrderRegexDescription} / Produktionsauftrag: {ProductionOrderRegexDescription} / Kundenauftrag: {CustomerOrderWithoutPositionRegexDescription} / PSP-Element: {PspElementRegexDescription}";
        }

        /// <summary>
        /// Get a regex description for customer orders without position number.
        /// </summary>
        /// <returns></returns>
        public static string GetCustomerOrderWithoutPositionRegexDescription()
        {
            return CustomerOrderWithoutPositionRegexDescription;
        }

        /// <summary>
        /// Get a regex description for customer order positions numbers only.
        /// </summary>
        /// <returns></returns>
        public static string GetCustomerOrderPositionRegexDescription()
        {
            return CustomerOrderPositionRegexDescription;
        }
    }
}
