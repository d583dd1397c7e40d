/*
 * Holds a set of text settings (an id, the software name, several links, a company and a contact
 * field) as an XML-serializable object. One shared instance is reachable through Current.
 */
using System;
using System.Xml.Serialization;
using FentaZa.Common;
using System.Security.Cryptography;

namespace FentaZa.Taobao.Common
{
    [Serializable()]
    [XmlRoot()]
    public class OEMInfo
    {
        /// <summary>
        /// Created empty on the first read of Current. Nothing here loads values into it, so each
        /// property stays null until a caller sets it.
        /// </summary>
        static OEMInfo _current;
        string _id;
        string _softname;
        string _homepage;
        string _updateUrl;

        string _helpUrl;

        string _shopUrl;

        string _company;

        string _wangwang;

        /// <summary>
        /// Has no setter, so callers can change the shared instance's properties but never replace
        /// the instance.
        /// </summary>
        public static OEMInfo Current
        {
            get
            {
                if (_current == null)
                    _current = new OEMInfo();
                return _current;
            }
        }


        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. Because XmlRoot is given no
        /// name, the root element takes the class name.
        /// </summary>
        public OEMInfo()
        {
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string SoftName
        {
            get { return _softname; }
            set { _softname = value; }
        }

        public string HomePage
        {
            get { return _homepage; }
            set { _homepage = value; }
        }

        public string UpdateUrl
        {
            get { return _updateUrl; }
            set { _updateUrl = value; }
        }


        public string HelpUrl
        {
            get { return _helpUrl; }
            set { _helpUrl = value; }
        }


        public string ShopUrl
        {
            get { return _shopUrl; }
            set { _shopUrl = value; }
        }

        public string Company
        {
            get { return _company; }
            set { _company = value; }
        }

        public string Wangwang
        {
            get { return _wangwang; }
            set { _wangwang = value; }
        }
    }
}
