using System;

namespace FentaZa.Taobao.Common
{
    /// <summary>
    /// Fields read from one item page. Strings default to empty and numbers to zero. StartTime and
    /// EndTime stay at DateTime.MinValue until set; GetProduct sets them to MinValue and MaxValue
    /// when absent.
    /// </summary>
    public class TaobaoProductDetail
    {
        /// <summary>
        /// 商品Id
        /// </summary>
        private string _productID = "";

        /// <summary>
        /// 商品Id
        /// </summary>
        public string ProductID
        {
            get { return _productID; }
            set { _productID = value; }
        }

        /// <summary>
        /// 商品数字型Id
        /// </summary>
        private string _itemNumID = "";

        /// <summary>
        /// 商品数字型Id
        /// </summary>
        public string ItemNumID
        {
            get { return _itemNumID; }
            set { _itemNumID = value; }
        }

        /// <summary>
        /// 商品Url
        /// </summary>
        private string _linkUrl = "";

        /// <summary>
        /// 商品Url
        /// </summary>
        public string LinkUrl
        {
            get { return _linkUrl; }
            set { _linkUrl = value; }
        }

        /// <summary>
        /// 商品印象Url
        /// </summary>
        private string _imgUrl = "";

        /// <summary>
        /// 商品印象Url
        /// </summary>
        public string ImgUrl
        {
            get { return _imgUrl; }
            set { _imgUrl = value; }
        }

        /// <summary>
        /// 卖家Id
        /// </summary>
        private string _sellerID = "";

        /// <summary>
        /// 卖家Id
        /// </summary>
        public string SellerID
        {
            get { return _sellerID; }
            set { _sellerID = value; }
        }

        /// <summary>
        /// 卖家名称
        /// </summary>
        private string _sellerName = "";

        /// <summary>
        /// 卖家名称
        /// </summary>
        public string SellerName
        {
            get { return _sellerName; }
            set { _sellerName = value; }
        }

        /// <summary>
        /// 卖家宝贝所在地
        /// </summary>
        private string _location = "";

        /// <summary>
        /// 卖家宝贝所在地
        /// </summary>
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// 卖家信用
        /// </summary>
        private int _sellerRate = 0;

        /// <summary>
        /// 卖家信用
        /// </summary>
        public int SellerRate
        {
            get { return _sellerRate; }
            set { _sellerRate = value; }
        }

        /// <summary>
        /// 商品标题
        /// </summary>
        private string _productName = "";

        /// <summary>
        /// 商品标题
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        /// <summary>
        /// 价格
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

        /// <summary>
        /// 月销量
        /// </summary>
        private int _soldCount = 0;

        /// <summary>
        /// 月销量
        /// </summary>
        public int SoldCount
        {
            get { return _soldCount; }
            set { _soldCount = value; }
        }

        /// <summary>
        /// 总销量
        /// </summary>
        private int _totalSoldCount = 0;

        /// <summary>
        /// 总销量
        /// </summary>
        public int TotalSoldCount
        {
            get { return _totalSoldCount; }
            set { _totalSoldCount = value; }
        }

        /// <summary>
        /// 收藏数
        /// </summary>
        private int _favorite = 0;

        /// <summary>
        /// 收藏数
        /// </summary>
        public int Favorite
        {
            get { return _favorite; }
            set { _favorite = value; }
        }

        /// <summary>
        /// Set to DateTime.MinValue by GetProduct when the page gives no start time.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// 开始上架时间
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        /// <summary>
        /// Set to DateTime.MaxValue by GetProduct when the page gives no end time.
        /// </summary>
        private DateTime _endTime;
        /// <summary>
        /// 下架时间
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        /// <summary>
        /// 描述相符评分
        /// </summary>
        private decimal _mark1 = 0M;

        /// <summary>
        /// 描述相符评分
        /// </summary>
        public decimal Mark1
        {
            // Mark1, Mark2 and Mark3 follow the order the scores appear on the page, not their
            // labels.
            get { return _mark1; }
            set { _mark1 = value; }
        }

        /// <summary>
        /// 服务态度评分
        /// </summary>
        private decimal _mark2 = 0M;

        /// <summary>
        /// 服务态度评分
        /// </summary>
        public decimal Mark2
        {
            get { return _mark2; }
            set { _mark2 = value; }
        }

        /// <summary>
        /// 物流服务评分
        /// </summary>
        private decimal _mark3 = 0M;

        /// <summary>
        /// 物流服务评分
        /// </summary>
        public decimal Mark3
        {
            get { return _mark3; }
            set { _mark3 = value; }
        }

        /// <summary>
        /// 卖家好评率
        /// </summary>
        private decimal _goodRate = 0M;

        /// <summary>
        /// 卖家好评率
        /// </summary>
        public decimal GoodRate
        {
            get { return _goodRate; }
            set { _goodRate = value; }
        }

        private string _service = "";
        /// <summary>
        /// 服务
        /// </summary>
        public string Service
        {
            get { return _service; }
            set { _service = value; }
        }

        private string _buyerListUrl = "";
        /// <summary>
        /// 购买记录Url
        /// </summary>
        public string BuyerListUrl
        {
            get { return _buyerListUrl; }
            set { _buyerListUrl = value; }
        }

        /// <summary>
        /// GetProduct never fills this; GetVisits returns the value for the caller to store.
        /// </summary>
        private int _visit = 0;
        /// <summary>
        /// 浏览量
        /// </summary>
        public int Visit
        {
            get { return _visit; }
            set { _visit = value; }
        }
    }
}
