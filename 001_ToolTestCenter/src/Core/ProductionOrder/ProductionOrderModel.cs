/*
 * Sorts an order id into one of several order kinds by its length, its first character and, for
 * links, the text after the last "item/", and keeps the id as possibly rewritten. The constructor
 * lower-cases and trims the input, then passes it by reference to TryGetOrderType, which may
 * shorten it. Value and Type expose the results, and IsValid accepts only the recognized kinds.
 */
using System.Linq;

namespace Tool.TestCenter.Core.ProductionOrder
{
    public class ProductionOrderModel
    {
        /// <summary>
        /// NotEnoughCharacters and UnKnown are the only members with explicit values (0 and 1); the
        /// rest follow as 2 to 5.
        /// </summary>
        public enum OrderType
        {
            NotEnoughCharacters = 0,
            UnKnown = 1,
            ProductionOrder,
            CustomerOrder,
            GeminiIssue,
            MaterialInspection
        }
        // Highest Number of all OrderList Numbers below
        private static int LengthoOfMaterialInspectionnOrder = 14;
        private static int LengthOfProductionOrder = 12;
        // Fits as well for S/SL Orders
        private static int LengthOfCustomerOrder = 10;
        // Shortest Number of all order lists Numbers below
        private static int MaxLengthOfGeminiIssueOrder = 6;
        private static int MinLengthOfGeminiIssueOrder = 5;
        private string _orderId;
        private OrderType _orderType;

        public OrderType Type => _orderType;

        public string Value => _orderId;

        public static int MaxOrderLength => new[] { LengthOfCustomerOrder, LengthOfProductionOrder, MaxLengthOfGeminiIssueOrder, LengthoOfMaterialInspectionnOrder}.Max();
        /// <summary>
        /// With the lengths 10, 12, 5 and 14 this gives 5, so any id shorter than five characters
        /// is rejected before any other test.
        /// </summary>
        public static int MinOrderLength => new[] { LengthOfCustomerOrder, LengthOfProductionOrder, MinLengthOfGeminiIssueOrder, LengthoOfMaterialInspectionnOrder}.Min();


        public ProductionOrderModel(string orderId)
        {
            _orderId = orderId.ToLower().Trim();
            // For a link, _orderId is replaced by the text after the last "item/" even when that
            // text is then not accepted as a GeminiIssue.
            _orderType = TryGetOrderType(ref _orderId);
        }

        public bool IsValid()
        {
            if (string.IsNullOrEmpty(_orderId)) return false;
            switch (_orderType)
            {
                case OrderType.ProductionOrder:
                case OrderType.CustomerOrder:
                case OrderType.MaterialInspection:
                case OrderType.GeminiIssue:
                    return true;
                default:
                    return false;
            }
        }

        public static OrderType TryGetOrderType(ref string orderId)
        {
            orderId = orderId?.ToLower();
            if (string.IsNullOrEmpty(orderId) || orderId.Length < MinOrderLength) return OrderType.NotEnoughCharacters;
            if (orderId.StartsWith("http"))
            {
                var startOfDataRead = "item/";
                var finalIndex = orderId.LastIndexOf(startOfDataRead);
                if (finalIndex > 0)
                {
                    orderId = orderId.Substring(finalIndex + startOfDataRead.Length);
                    if (orderId.Length >= MinLengthOfGeminiIssueOrder && orderId.Length <= MaxLengthOfGeminiIssueOrder && orderId[0] != '0')
                    {
                        return OrderType.GeminiIssue;
                    }
                }
            }
            else
            {
                if (orderId.Length == LengthOfProductionOrder && orderId[0] != '0')
                {
                    return OrderType.ProductionOrder;
                }
                // A ten-character id counts as a customer order only if its third character is
                // '2', as in "1020000000"; fourteen-character ids are accepted whatever their
                // first character is.
                if (orderId.Length == LengthOfCustomerOrder && orderId[0] != '0' && orderId[2] == '2')
                {
                    return OrderType.CustomerOrder;
                }
                if (orderId.Length == LengthoOfMaterialInspectionnOrder)
                {
                    return OrderType.MaterialInspection;
                }
            }
            return OrderType.UnKnown;
        }
    }
}
