/*
 * Holds one page of rating results: a set of integer paging values that callers assign and read
 * back, plus a lazily created list of RateItem entries. The class computes nothing itself, so
 * keeping the paging values consistent with each other and with the list is up to whoever fills
 * it.
 */
using System.Collections.Generic;

namespace FentaZa.Taobao.Common
{
    /// <summary>
    /// 评价结果类
    /// </summary>
    public class RateResult
    {

        /// <summary>
        /// 最后一页
        /// </summary>
        private int _lastPage;

        /// <summary>
        /// 当前页
        /// </summary>
        private int _page;

        /// <summary>
        /// These paging values are plain storage with no validation or cross-checks; each starts at
        /// 0 until assigned, and nothing here derives one from another, so setting items does not
        /// update pages or endIndex.
        /// </summary>
        private int _items;
        private int _pages;
        private int _beginIndex;
        private int _length;
        private int _firstPage;
        private int _endIndex;
        private int _offset;
        private int _itemsPerPage;
        private int _watershed;
        private int _maxPage;
        private int _currentPageNum;

        /// <summary>
        /// 评价内容列表
        /// </summary>
        private List<RateItem> _rateItems;

        /// <summary>
        /// 最后一页
        /// </summary>
        public int lastPage
        {
            get { return _lastPage; }
            set { _lastPage = value; }
        }

        /// <summary>
        /// 当前页
        /// </summary>
        public int page
        {
            get { return _page; }
            set { _page = value; }
        }

        public int items
        {
            get { return _items; }
            set { _items = value; }
        }

        public int pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        public int beginIndex
        {
            get { return _beginIndex; }
            set { _beginIndex = value; }
        }

        public int length
        {
            get { return _length; }
            set { _length = value; }
        }

        public int firstPage
        {
            get { return _firstPage; }
            set { _firstPage = value; }
        }

        public int endIndex
        {
            get { return _endIndex; }
            set { _endIndex = value; }
        }

        public int offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public int itemsPerPage
        {
            get { return _itemsPerPage; }
            set { _itemsPerPage = value; }
        }

        public int watershed
        {
            get { return _watershed; }
            set { _watershed = value; }
        }

        public int maxPage
        {
            get { return _maxPage; }
            set { _maxPage = value; }
        }

        public int currentPageNum
        {
            get { return _currentPageNum; }
            set { _currentPageNum = value; }
        }

        /// <summary>
        /// 评价内容列表
        /// </summary>
        public List<RateItem> RateItems
        {
            get
            {
                // The list is created on the first read, so RateItems never returns null and every
                // later read returns that same instance; with no setter, callers fill it by adding
                // to the returned list.
                if (_rateItems == null)
                    _rateItems = new List<RateItem>();
                return _rateItems;
            }
        }
    }
}
