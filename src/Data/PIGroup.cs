using System;
using System.Collections.Generic;
using EveAI.Product;

namespace Wellalin.PICalc.Data
{
    class PIGroup
    {
        /// <summary>
        /// Constructs a PI group as a container for (recursively) all the group's
        /// child groups, and each group gets its own list of schematics.
        /// </summary>
        public PIGroup(MarketGroup group)
        {
            this.group = group;
            components = new List<Object>();

            // Builds the whole subtree eagerly and recursively; child groups are added before the
            // group's products, so subgroups list first.
            foreach (MarketGroup childGroup in MainWindow.EveData.GetMarketGroupChildren(group))
            {
                components.Add(new PIGroup(childGroup));
            }
            foreach (ProductType type in MainWindow.EveData.GetMarketGroupProductTypes(group))
            {
                components.Add(new POSStructure(type));
            }
        }
            
        /// <summary>
        /// Constructs a PI group containing the specified schematics only.
        /// </summary>
        public PIGroup(MarketGroup group, List<PISchematic> schematics)
        {
            this.group = group;
            // Copies the list, so later changes to the caller's list do not show here.
            components = new List<object>(schematics);
        }

        public string Name
        { get { return group.Name + " "; } }

        /// <summary>
        /// Holds PIGroup, POSStructure or PISchematic items, hence the object element type.
        /// </summary>
        public List<object> Components { get { return components; } }

        public string Icon
        {
            get
            {
                // Falls back to the parent group's icon, then to the packaged fallback.
                if (group.Icon != null)
                {
                    return IconHelper.GetIcon(group.Icon);
                }
                else if (group.ParentGroup.Icon != null)
                {
                    return IconHelper.GetIcon(group.ParentGroup.Icon);
                }
                return IconHelper.FallbackIcon;
            }
        }

        private MarketGroup group;

        private List<object> components;
    }
}
