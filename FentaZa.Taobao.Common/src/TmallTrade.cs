/*
 * A plain record of one trade, holding buyer, price, quantity, time, status and model text as
 * get/set properties over private fields.
 */
using System;

namespace FentaZa.Taobao.Common
{
    public class TmallTrade
    {
        /// <summary>
        /// The string fields have no initializer, so unset values read null, and an unset TradeTime
        /// reads DateTime.MinValue.
        /// </summary>
        private string _buyer; // 买家
        public string Buyer
        {
            get { return _buyer; }
            set { _buyer = value; }
        }

        /// <summary>
        /// Price is a double, so summing many trades can show binary rounding.
        /// </summary>
        private double _price;
        public double Price
        {
            get { return _price; }
            set { _price = value; }
        }

        private int _amount;
        public int Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        private DateTime _dt;
        public DateTime TradeTime
        {
            get { return _dt; }
            set { _dt = value; }
        }

        private string _status; // 状态
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private string _model; // 信息
        public string Model
        {
            get { return _model; }
            set { _model = value; }
        }        

    }
}
