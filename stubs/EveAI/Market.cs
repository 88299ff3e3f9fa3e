// Stand-in for the EveAI library (namespace EveAI.Live.Market) and the EVE-Central market server
// that it asks: the sell orders come from a plain file, MarketOrders.txt, beside this assembly, and
// nothing goes over the network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EveAI.Map;
using EveAI.Product;

namespace EveAI.Live.Market
{
    /// <summary>
    /// A market that answers a type's statistics in a region.
    /// </summary>
    public abstract class MarketApi
    {
        /// <summary>
        /// Null where the region has no orders of that type.
        /// </summary>
        public abstract ProductStatistics GetProductStatistics(ProductType product, Region region);
    }

    public class ProductStatistics
    {
        /// <summary>
        /// The price of one unit.
        /// </summary>
        public double ProductValue { get; set; }
    }

    /// <summary>
    /// Answers the median price of the sell orders of a type in a region.
    /// </summary>
    public class EveCentralMarketApi : MarketApi
    {
        /// <summary>
        /// The orders file's name, beside this assembly.
        /// </summary>
        public const string FileName = "MarketOrders.txt";

        /// <summary>
        /// Reads the orders file, whose lines are "region|type|price"; each names a region and a
        /// type of the data.
        /// </summary>
        public EveCentralMarketApi(DataCore data)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(EveCentralMarketApi).Assembly.Location), FileName);
            foreach (var line in File.ReadAllLines(file))
            {
                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }
                var fields = line.Split('|');
                var key = Tuple.Create(data.Regions.First(r => r.Name == fields[0]), data.ProductTypes.First(t => t.Name == fields[1]));
                if (!orders.ContainsKey(key))
                {
                    orders.Add(key, new List<double>());
                }
                orders[key].Add(double.Parse(fields[2], CultureInfo.InvariantCulture));
            }
        }

        public override ProductStatistics GetProductStatistics(ProductType product, Region region)
        {
            List<double> prices;
            if (!orders.TryGetValue(Tuple.Create(region, product), out prices))
            {
                return null;
            }
            var sorted = prices.OrderBy(p => p).ToList();
            int middle = sorted.Count / 2;
            double median = sorted.Count % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
            return new ProductStatistics { ProductValue = median };
        }

        private readonly Dictionary<Tuple<Region, ProductType>, List<double>> orders = new Dictionary<Tuple<Region, ProductType>, List<double>>();
    }
}
