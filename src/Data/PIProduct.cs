using EveAI.Live.Market;
using EveAI.Product;

namespace Wellalin.PICalc.Data
{
    /// <summary>
    /// A node of the production tree: a product made in the given quantity.
    /// </summary>
    class PIProduct : PIObject
    {
        /// <summary>
        /// Initialises a new instance of this class.
        /// </summary>
        public PIProduct(ProductType product, int quantity, double timePerUnit) : base(quantity, timePerUnit)
        {
            this.product = product;
        }

        public override string Name
        {
            get { return product.Name; }
        }

        public override string Icon
        {
            get { return IconHelper.GetIcon(product.Icon); }
        }

        /// <summary>
        /// Looks up the market value through the PriceLookup class, then does the same for every
        /// child with the same update, so update runs once for each node of the tree.
        /// </summary>
        public override void GetValueFromMarket(PriceLookup priceLookup, PIObject.UpdateDelegate update)
        {
            // Repeated lookups of the same product are answered from the region cache. update runs
            // even when no statistics come back, so it must not be null.
            ProductStatistics stats = priceLookup.GetProductStatistics(product);
            // "stat" can be null, if there is e.g. no path between the selected regions.
            GetValueFromMarket(stats);
            // Fire the updated event.
            update.Invoke();

            foreach (PIObject child in Components)
            {
                child.GetValueFromMarket(priceLookup, update);
            }
        }

        private ProductType product;
    }
}
