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
        /// Looks up the market value as NormalMaterial does, then does the same for every child with
        /// the same update, so update runs once for each node of the tree.
        /// </summary>
        public override void GetValueFromMarket(PriceLookup priceLookup, PIObject.UpdateDelegate update)
        {
            ProductStatistics stats = priceLookup.GetProductStatistics(product);
            GetValueFromMarket(stats);
            update.Invoke();

            foreach (PIObject child in Components)
            {
                child.GetValueFromMarket(priceLookup, update);
            }
        }

        private ProductType product;
    }
}
