using System;
using System.Linq;
using EveAI;
using EveAI.Live.Market;
using EveAI.Map;
using EveAI.Planetary;
using EveAI.Product;
using Wellalin.PICalc.Data;
using Xunit;

namespace Wellalin.PICalc.Tests
{
    public class ProductionTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test reads its own copy of the data.
        /// </summary>
        public ProductionTests()
        {
            // As MainWindow loads it, from the folder of the running program.
            new StaticDataDataReader(data, AppDomain.CurrentDomain.BaseDirectory).Read(DataTypes.Schematics);
        }

        [Fact]
        public void TreeTimeIsTheSlowestChildPlusItsOwnTime()
        {
            var tree = RoboticsTree();

            // P1 80 at 90 s = 2 h, P2 10 at 720 s = 2 h, P3 3 at 1200 s = 1 h.
            Assert.Equal(TimeSpan.FromHours(5), tree.Root.Time);

            // Assume processed clears the time of the products made straight from raw materials.
            foreach (var leaf in tree.Leaves)
            {
                leaf.ClearTime();
            }
            // With the P1 hours cleared, only P2 2 h plus P3 1 h remain.
            Assert.Equal(TimeSpan.FromHours(3), tree.Root.Time);
        }

        [Fact]
        public void ShowingValueFillsValueAndCostFromTheRegionsMarket()
        {
            var tree = RoboticsTree();
            var lookup = new PriceLookup(new EveCentralMarketApi(data)) { Region = Region("The Forge") };
            int updates = 0;

            tree.Root.GetValueFromMarket(lookup, delegate { updates++; });

            // One callback per node: the root, two P2 and four P1 products.
            Assert.Equal(7, updates);
            // Value is the root's quantity times the unit price: 3 × 71000 = 213000.
            Assert.Equal(3 * 71000, tree.Root.Value);
            // Only the leaves count: 80 each of Reactive Metals, Precious Metals, Toxic Metals and Chiral Structures.
            Assert.Equal(80 * (455 + 510 + 470 + 480), tree.Root.Cost, 6);
        }

        [Fact]
        public void RegionWithoutOrdersLeavesTheValueAtZero()
        {
            var tree = RoboticsTree();
            var lookup = new PriceLookup(new EveCentralMarketApi(data)) { Region = Region("Heimatar") };

            tree.Root.GetValueFromMarket(lookup, delegate { });

            Assert.Equal(0, tree.Root.Value);
            Assert.Equal(0, tree.Root.Cost);
        }

        [Fact]
        public void ChangingTheRegionAsksTheMarketAgain()
        {
            var market = new CountingMarket(new EveCentralMarketApi(data));
            var lookup = new PriceLookup(market) { Region = Region("The Forge") };
            var water = Type("Water");

            var forge = lookup.GetProductStatistics(water);
            // Setting the same region again keeps the stored statistics, so the market is asked
            // only once.
            lookup.Region = Region("The Forge");
            lookup.GetProductStatistics(water);
            Assert.Equal(1, market.Calls);

            lookup.Region = Region("Domain");
            var domain = lookup.GetProductStatistics(water);
            Assert.Equal(2, market.Calls);
            Assert.Equal(420, forge.ProductValue);
            Assert.Equal(441, domain.ProductValue, 6);
        }

        [Fact]
        public void ControlTowerNeedsCommoditiesOtherMaterialsAndSkills()
        {
            var tower = new POSStructure(Type("Amarr Control Tower"));

            var robotics = tower.Materials.Single(m => m.RequiredType.Name == "Robotics");
            Assert.Contains(data.Schematics, s => s.Output[0].Type == robotics.RequiredType);
            var tritanium = tower.Materials.Single(m => m.RequiredType.Name == "Tritanium");
            Assert.False(tritanium.IsSkill());
            Assert.DoesNotContain(data.Schematics, s => s.Output[0].Type == tritanium.RequiredType);
            var skills = tower.Materials.Where(m => m.IsSkill()).Select(m => m.RequiredType.Name + " " + m.Quantity);
            // Assert.Equal compares sequences in order, so the skills must come in this order.
            Assert.Equal(new[] { "Industry 5", "Mass Production 1" }, skills);
        }

        /// <summary>
        /// 3 Robotics as MainWindow builds the tree: under each P2 input, its P1 inputs.
        /// </summary>
        private (PISchematic Root, PIProduct[] Leaves) RoboticsTree()
        {
            // 3600 s over 3 units gives the 1200 s per Robotics that the time test uses.
            var root = new PISchematic(Schematic("Robotics"), 3, 3600.0 / 3);
            // Mechanical Parts must be added first to be Components[0], and Consumer Electronics
            // Components[1], before their second inputs go under them.
            var leaves = new[]
            {
                Add(Add(root, "Mechanical Parts", 10), "Reactive Metals", 80),
                Add(root.Components[0], "Precious Metals", 80),
                Add(Add(root, "Consumer Electronics", 10), "Toxic Metals", 80),
                Add(root.Components[1], "Chiral Structures", 80)
            };
            return (root, leaves);
        }

        private PIProduct Add(PIObject parent, string name, int quantity)
        {
            var scm = Schematic(name);
            // Seconds per unit: the schematic's cycle time over the units one cycle makes.
            var product = new PIProduct(Type(name), quantity, scm.CycleTime.TotalSeconds / scm.Output[0].Quantity);
            parent.Components.Add(product);
            return product;
        }

        private Schematic Schematic(string output)
        {
            // Single fails the test if no schematic, or more than one, makes this output.
            return data.Schematics.Single(s => s.Output[0].Type.Name == output);
        }

        private ProductType Type(string name)
        {
            return data.ProductTypes.Single(t => t.Name == name);
        }

        private Region Region(string name)
        {
            return data.Regions.Single(r => r.Name == name);
        }

        /// <summary>
        /// Passes requests to the wrapped market and counts them, so tests can see when the lookup
        /// reuses results.
        /// </summary>
        private class CountingMarket : MarketApi
        {
            public CountingMarket(MarketApi market)
            {
                this.market = market;
            }

            public int Calls { get; private set; }

            public override ProductStatistics GetProductStatistics(ProductType product, Region region)
            {
                Calls++;
                return market.GetProductStatistics(product, region);
            }

            private readonly MarketApi market;
        }

        private readonly DataCore data = new DataCore();
    }
}
