/*
 * Caches market statistics per product for the current region, querying the market API only on a
 * product's first request.
 */
using System.Collections.Generic;
using EveAI.Product;
using EveAI.Live.Market;
using EveAI.Map;

namespace Wellalin.PICalc.Data
{
    public class PriceLookup
    {
        Dictionary<ProductType, ProductStatistics> cache;
        Region region;
        MarketApi market;

        public PriceLookup(MarketApi marketApi)
        {
            market = marketApi;
            cache = new Dictionary<ProductType, ProductStatistics>();
        }

        public Region Region
        {
            get { return region; }
            // Only a change of region empties the cache, so prices from the old region are not
            // reused.
            set { if (region == value) { return; } region = value; cache.Clear(); }
        }

        public ProductStatistics GetProductStatistics(ProductType product)
        {
            if (!cache.ContainsKey(product))
            {
                // The API result, even null, is stored and returned to every later call for that
                // product.
                cache.Add(product, market.GetProductStatistics(product, region));
            }
            return cache[product];
        }
    }
}
