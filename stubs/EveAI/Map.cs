// Stand-in for the EveAI library (namespace EveAI.Map): only the members that PICalc calls.
namespace EveAI.Map
{
    /// <summary>
    /// A region of the game's map, where market prices are looked up.
    /// </summary>
    public class Region
    {
        public string Name { get; set; }

        /// <summary>
        /// The region combo box shows the region as it is, so this gives its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
