using EveAI.Planetary;

namespace Wellalin.PICalc.Data
{
    /// <summary>
    /// The root of a production tree: the output product of a schematic.
    /// </summary>
    class PISchematic : PIProduct
    {
        /// <summary>
        /// An entry of the selector: one unit of the schematic's output.
        /// </summary>
        public PISchematic(Schematic schematic)
            : this(schematic, 1, schematic.CycleTime.TotalSeconds / schematic.Output[0].Quantity)
        {
        }

        /// <summary>
        /// Initialises a new instance of this class.
        /// </summary>
        public PISchematic(Schematic schematic, int quantity, double timePerUnit)
            : base(schematic.Output[0].Type, quantity, timePerUnit)
        {
            this.schematic = schematic;
        }

        public Schematic Schematic
        {
            get { return schematic; }
        }

        private Schematic schematic;
    }
}
