/*
 * Plain data holder for one trade record: buyer, price, amount, time, status and model, stored
 * exactly as set with no validation or derived values.
 */
using System;

namespace FentaZa.Taobao.Common
{
    public class TaobaoTrade
    {
        private string _buyer;
        private double _price;
        private int _amount;
        /// <summary>
        /// Backs TradeTime; it stays DateTime.MinValue until assigned, just as the string fields
        /// stay null and the numbers 0.
        /// </summary>
        private DateTime _dt;
        private string _status;
        private string _model;

        public string Buyer
        {
            get { return _buyer; }
            set { _buyer = value; }
        }

        public double Price
        {
            get { return _price; }
            set { _price = value; }
        }

        public int Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        public DateTime TradeTime
        {
            get { return _dt; }
            set { _dt = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string Model
        {
            get { return _model; }
            set { _model = value; }
        }
    }
}
