using System.Collections.Generic;
using EveAI.Product;

namespace Wellalin.PICalc.Data
{
    /// <summary>
    /// A starbase or sovereignty structure, whose blueprint needs commodities, other materials and skills.
    /// </summary>
    class POSStructure
    {
        /// <summary>
        /// Initialises a new instance of this class.
        /// </summary>
        public POSStructure(ProductType product)
        {
            this.product = product;
        }

        public string Name
        {
            get { return product.Name; }
        }

        /// <summary>
        /// What the blueprint needs to build one structure.
        /// </summary>
        public List<ActivityUsage> Materials
        {
            get { return product.BlueprintRequirements; }
        }

        private ProductType product;
    }
}
