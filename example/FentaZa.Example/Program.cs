/*
 * Command-line example that parses a saved product page with TaobaoProductDetailHelper and prints
 * selected fields as one JSON object, with the seller fields nested under Seller. It prints a hint
 * and exits with 1 when no path to an existing file is given. Otherwise it prints the JSON
 * followed by a line break and returns 0.
 */
using System;
using System.IO;
using FentaZa.Common.Json;
using FentaZa.Taobao.Common;

namespace FentaZa.Example
{
    /// <summary>
    /// Reads a saved item page and prints the product found in it as JSON text.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0 || !File.Exists(args[0]))
            {
                Console.WriteLine("Give the path of a saved item page, such as sample-item.html.");
                return 1;
            }

            // The helper is built with null, and the whole page is read into memory before it is
            // parsed.
            TaobaoProductDetailHelper helper = new TaobaoProductDetailHelper(null);
            TaobaoProductDetail product = helper.GetProduct(File.ReadAllText(args[0]));

            JsonObject seller = new JsonObject();
            seller.Add("SellerID", product.SellerID);
            seller.Add("SellerName", product.SellerName);
            seller.Add("SellerRate", product.SellerRate);
            seller.Add("GoodRate", (double)product.GoodRate);
            seller.Add("Mark1", (double)product.Mark1);
            seller.Add("Mark2", (double)product.Mark2);
            seller.Add("Mark3", (double)product.Mark3);

            JsonObject json = new JsonObject();
            json.Add("ProductID", product.ProductID);
            json.Add("ItemNumID", product.ItemNumID);
            json.Add("ProductName", product.ProductName);
            json.Add("Price", (double)product.Price);
            json.Add("Location", product.Location);
            json.Add("ImgUrl", product.ImgUrl);
            json.Add("SoldCount", product.SoldCount);
            json.Add("TotalSoldCount", product.TotalSoldCount);
            json.Add("Favorite", product.Favorite);
            // Times are written as text in a sortable 24-hour format, because JSON has no date
            // type.
            json.Add("StartTime", product.StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
            json.Add("EndTime", product.EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
            json.Add("Service", product.Service);
            // This boolean comes from Service and is true only when Service equals the fixed
            // literal exactly.
            json.Add("ConsumerProtection", product.Service == "消保");
            json.Add("BuyerListUrl", product.BuyerListUrl);
            json.Add("Seller", seller);

            json.Write(new JsonWriter(Console.Out));
            Console.WriteLine();
            return 0;
        }
    }
}
