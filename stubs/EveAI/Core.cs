// Stand-in for the EveAI library (namespace EveAI): only the members that PICalc calls. The static
// data comes from a plain file, StaticData.txt, that ships with PICalc.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EveAI.Map;
using EveAI.Planetary;
using EveAI.Product;

namespace EveAI
{
    /// <summary>
    /// Holds the game's static data, as StaticDataDataReader loads it.
    /// </summary>
    public class DataCore
    {
        public List<Schematic> Schematics { get; } = new List<Schematic>();

        public List<MarketGroup> MarketGroups { get; } = new List<MarketGroup>();

        public List<Region> Regions { get; } = new List<Region>();

        public List<ProductType> ProductTypes { get; } = new List<ProductType>();

        public IEnumerable<MarketGroup> GetMarketGroupChildren(MarketGroup group)
        {
            return MarketGroups.Where(g => g.ParentGroup == group);
        }

        public IEnumerable<ProductType> GetMarketGroupProductTypes(MarketGroup group)
        {
            return ProductTypes.Where(t => t.MarketGroup == group);
        }
    }

    /// <summary>
    /// What StaticDataDataReader reads.
    /// </summary>
    public enum DataTypes
    {
        /// <summary>
        /// The schematics, with the regions, market groups and types that they and the window need.
        /// </summary>
        Schematics
    }

    /// <summary>
    /// An icon of the game's icon set, named as "ObjectID_IconType".
    /// </summary>
    public class Icon
    {
        public string IconFile { get; set; }
    }

    /// <summary>
    /// Reads the static data file into a DataCore.
    /// </summary>
    public class StaticDataDataReader
    {
        /// <summary>
        /// The data file's name, in the folder given to the constructor.
        /// </summary>
        public const string FileName = "StaticData.txt";

        public StaticDataDataReader(DataCore core, string folder)
        {
            this.core = core;
            this.folder = folder;
        }

        /// <summary>
        /// Reads the file's records, each a line of fields split by '|'; a record names only what
        /// earlier lines define. Lines that are empty or start with '#' are skipped.
        /// </summary>
        public void Read(DataTypes types)
        {
            var groups = new Dictionary<string, Group>();
            var categories = new Dictionary<string, Category>();
            var marketGroups = new Dictionary<string, MarketGroup>();
            var productTypes = new Dictionary<string, ProductType>();

            foreach (var line in File.ReadAllLines(Path.Combine(folder, FileName)))
            {
                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }
                var fields = line.Split('|');
                switch (fields[0])
                {
                    case "region":
                        core.Regions.Add(new Region { Name = fields[1] });
                        break;
                    case "group":
                        if (!categories.ContainsKey(fields[2]))
                        {
                            categories.Add(fields[2], new Category { Name = fields[2] });
                        }
                        groups.Add(fields[1], new Group { Name = fields[1], Category = categories[fields[2]] });
                        break;
                    case "marketgroup":
                        var marketGroup = new MarketGroup { Name = fields[1], ParentGroup = fields[2] == "" ? null : marketGroups[fields[2]] };
                        marketGroups.Add(marketGroup.Name, marketGroup);
                        core.MarketGroups.Add(marketGroup);
                        break;
                    case "type":
                        var type = new ProductType { Name = fields[1], Group = groups[fields[2]], MarketGroup = fields[3] == "" ? null : marketGroups[fields[3]] };
                        productTypes.Add(type.Name, type);
                        core.ProductTypes.Add(type);
                        break;
                    case "schematic":
                        var schematic = new Schematic { CycleTime = TimeSpan.FromSeconds(int.Parse(fields[1])) };
                        schematic.Output.Add(ReadResourceSet(fields[2], productTypes));
                        schematic.Input.AddRange(fields.Skip(3).Select(f => ReadResourceSet(f, productTypes)));
                        core.Schematics.Add(schematic);
                        break;
                    case "blueprint":
                        productTypes[fields[1]].BlueprintRequirements.AddRange(fields.Skip(2).Select(f => ReadResourceSet(f, productTypes))
                            .Select(r => new ActivityUsage { RequiredType = r.Type, Quantity = r.Quantity }));
                        break;
                    default:
                        throw new InvalidDataException("Unknown record in " + FileName + ": " + line);
                }
            }
        }

        /// <summary>
        /// Reads a field such as "3000 Aqueous Liquids": a quantity, a space, then a type's name.
        /// </summary>
        private static ResourceSet ReadResourceSet(string field, Dictionary<string, ProductType> productTypes)
        {
            int space = field.IndexOf(' ');
            return new ResourceSet { Quantity = int.Parse(field.Substring(0, space)), Type = productTypes[field.Substring(space + 1)] };
        }

        private DataCore core;

        private string folder;
    }
}
