using EveAI.Product;

namespace Wellalin.PICalc.Data
{
    /// <summary>
    /// A structure material that no schematic makes: a product with no production time and no children.
    /// </summary>
    class NormalMaterial : PIProduct
    {
        /// <summary>
        /// Initialises a new instance of this class.
        /// </summary>
        public NormalMaterial(ProductType product, int quantity) : base (product, quantity, 0)
        {
        }
    }
}
