/*
 * Models a required skill as a PIObject whose Quantity holds the level, taking its name and icon
 * from its product type and skipping market pricing.
 */
using EveAI.Product;
using EveAI.Live.Market;

namespace Wellalin.PICalc.Data
{
    class Skill : PIObject
    {
        public Skill(ProductType product, int quantity) : base(quantity, 0)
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

        public string SkillLevel
        {
            get
            {
                string level = "-";
                // Levels 1 to 5 become Roman numerals, so 3 gives "Level III"; any other value
                // gives "Level -".
                switch (Quantity)
                {
                    case 1: level = "I"; break;
                    case 2: level = "II"; break;
                    case 3: level = "III"; break;
                    case 4: level = "IV"; break;
                    case 5: level = "V"; break;
                }
                return string.Format("Level {0}", level);
            }
        }

        /// <summary>
        /// The cached value stays at its initial 0 here, so a skill contributes nothing to Value or
        /// Cost.
        /// </summary>
        public override void GetValueFromMarket(PriceLookup priceLookup, PIObject.UpdateDelegate update)
        {
        }

        private ProductType product;
    }
}
