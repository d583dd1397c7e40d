/*
 * A mutable record of one product, holding its ID, code, name, price, quantity, description and
 * state, each exposed as a plain get/set property over a private backing field with no logic in
 * between.
 */
namespace FentaZa.Taobao.Common
{
    public class InnerProduct
    {
        /// <summary>
        /// Every string field starts as an empty string, so a fresh instance reads back "" rather
        /// than null until a setter runs; the setters themselves do not reject null.
        /// </summary>
        private string _productID = "";
        /// <summary>
        /// 商品ID, 如19609851904
        /// </summary>
        public string ProductID
        {
            get { return _productID; }
            set { _productID = value; }
        }

        private string _code = "";
        /// <summary>
        /// Code, 如 V134-狸花雨伞
        /// </summary>
        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        private string _productName = "";
        /// <summary>
        /// 商品名称
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        /// <summary>
        /// Price and Amount start at zero and are stored exactly as given, with no range check, so
        /// negative or zero values pass through unchanged.
        /// </summary>
        private decimal _price = 0M;
        /// <summary>
        /// 价格
        /// </summary>
        public decimal Price
        {
            get { return _price; }
            set { _price = value; }
        }

        private int _amount = 0;
        /// <summary>
        /// 商品数量
        /// </summary>
        public int Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        private string _description = "";
        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private string _state = "";
        /// <summary>
        /// 状态
        /// </summary>
        public string State
        {
            get { return _state; }
            set { _state = value; }
        }
    }
}
