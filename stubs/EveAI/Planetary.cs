// Stand-in for the EveAI library (namespace EveAI.Planetary): only the members that PICalc calls.
using System;
using System.Collections.Generic;
using EveAI.Product;

namespace EveAI.Planetary
{
    /// <summary>
    /// A planetary schematic: the inputs that one cycle takes, the output it gives and how long it runs.
    /// </summary>
    public class Schematic
    {
        public List<ResourceSet> Input { get; } = new List<ResourceSet>();

        public List<ResourceSet> Output { get; } = new List<ResourceSet>();

        public TimeSpan CycleTime { get; set; }
    }

    /// <summary>
    /// A quantity of one type, taken or given by a schematic's cycle.
    /// </summary>
    public class ResourceSet
    {
        public ProductType Type { get; set; }

        public int Quantity { get; set; }
    }
}
