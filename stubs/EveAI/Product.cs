// Stand-in for the EveAI library (namespace EveAI.Product): only the members that PICalc calls.
using System.Collections.Generic;

namespace EveAI.Product
{
    /// <summary>
    /// A type of item in the game.
    /// </summary>
    public class ProductType
    {
        public string Name { get; set; }

        public Group Group { get; set; }

        /// <summary>
        /// Null for a type that is not sold on the market.
        /// </summary>
        public MarketGroup MarketGroup { get; set; }

        public Icon Icon { get; set; }

        /// <summary>
        /// What the type's blueprint needs to build one unit: materials, and skills with the level
        /// as the quantity. Empty where the type has no blueprint.
        /// </summary>
        public List<ActivityUsage> BlueprintRequirements { get; } = new List<ActivityUsage>();

        /// <summary>
        /// The materials list shows the type as it is, so this gives its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class Group
    {
        public string Name { get; set; }

        public Category Category { get; set; }
    }

    public class Category
    {
        public string Name { get; set; }
    }

    public class MarketGroup
    {
        public string Name { get; set; }

        /// <summary>
        /// Null for a top-level group.
        /// </summary>
        public MarketGroup ParentGroup { get; set; }

        public Icon Icon { get; set; }
    }

    /// <summary>
    /// One requirement of a blueprint: a type and its quantity (the level, for a skill).
    /// </summary>
    public class ActivityUsage
    {
        public ProductType RequiredType { get; set; }

        public long Quantity { get; set; }
    }
}
