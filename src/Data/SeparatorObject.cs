/*
 * Provides an empty PIObject with a blank name, zero quantity, zero time and zero value, and the
 * fallback icon; its market lookup does nothing and never calls the update callback.
 */
namespace Wellalin.PICalc.Data
{
    class SeparatorObject : PIObject
    {
        public SeparatorObject()
            : base(0, 0)
        {
        }

        public override string Name
        {
            get { return ""; }
        }

        public override string Icon
        {
            get { return IconHelper.FallbackIcon; }
        }

        public override void GetValueFromMarket(PriceLookup priceLookup, PIObject.UpdateDelegate update)
        {
        }
    }
}
