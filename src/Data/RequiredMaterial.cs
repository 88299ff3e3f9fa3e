/*
 * Pairs a processed material and its quantity with a raw material and its quantity, plus a list of
 * planet type names, and exposes icon paths for display.
 */
using EveAI.Product;
namespace Wellalin.PICalc.Data
{
    class RequiredMaterial
    {

        public RequiredMaterial(ProductType processedMaterial, int processedQuantity, ProductType rawMaterial, int rawQuantity, string[] planets)
        {
            ProcessedMaterial = processedMaterial;
            ProcessedQuantity = processedQuantity;
            RawMaterial = rawMaterial;
            RawQuantity = rawQuantity;
            PlanetTypes = planets;
        }

        public ProductType ProcessedMaterial { get; set; }
        public int ProcessedQuantity { get; set; }

        public ProductType RawMaterial { get; set; }
        public int RawQuantity { get; set; }

        public string[] PlanetTypes { get; set; }

        public string ProcessedIcon
        {
            // GetIcon returns the fallback icon when the material has no icon or when no matching
            // PNG file exists.
            get { return IconHelper.GetIcon(ProcessedMaterial.Icon); }
        }

        public string RawIcon
        {
            get { return IconHelper.GetIcon(RawMaterial.Icon); }
        }
    }
}
