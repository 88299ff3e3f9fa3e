using System;
using System.Collections.Generic;
using EveAI.Live.Market;
using System.Collections.ObjectModel;

namespace Wellalin.PICalc.Data
{
    /// <summary>
    /// Model object which represents a PI component.
    /// </summary>
    abstract class PIObject
    {
        public abstract string Name { get; }

        public abstract string Icon { get; }

        public delegate void UpdateDelegate();
        /// <summary>
        /// Implementations that look up a price call update after storing it; Skill and
        /// SeparatorObject do nothing.
        /// </summary>
        public abstract void GetValueFromMarket(PriceLookup priceLookup, UpdateDelegate update);

        /// <summary>
        /// Protected default constructor, for derived classes.
        /// </summary>
        protected PIObject() { }

        /// <summary>
        /// Constructs a new PIObject.
        /// </summary>
        /// <param name="quantity">The required quantity of this component.</param>
        /// <param name="timePerUnit">The time taken to produce a single unit of this component.</param>
        protected PIObject(int quantity, double timePerUnit)
        {
            this.quantity = quantity;
            this.timePerUnit = timePerUnit;
            value = 0;
            components = new ObservableCollection<PIObject>();
        }

        /// <summary>
        /// Gets and sets the quantity of units required.
        /// </summary>
        public int Quantity
        {
            get { return quantity; }
            set { quantity = value; }
        }
        
        /// <summary>
        /// The estimated total time required to produce the items for this component,
        /// including the longest time taken by any of its subcomponents.
        /// </summary>
        public TimeSpan Time
        {
            // Children are taken as produced side by side, so the total is the slowest child plus
            // this object's own time: children of 2 h and 5 h under a 600-second unit made 3 times
            // give 5.5 h.
            get
            {
                // Leaf point, just return the time for this object.
                if (Components.Count == 0)
                {
                    // A leaf takes its per-unit seconds times quantity, e.g. 3600 seconds for 4
                    // units gives 4 hours.
                    return TimeSpan.FromSeconds(timePerUnit * Quantity);
                }

                // Find maximum time for all children.
                TimeSpan maximum = new TimeSpan();
                foreach (PIObject child in Components)
                {
                    if (child.Time > maximum)
                    {
                        maximum = child.Time;
                    }
                }
                maximum = maximum.Add(TimeSpan.FromSeconds(timePerUnit * Quantity));

                return maximum;
            }
        }

        /// <summary>
        /// The cached value of each individual item multiplied by the required quantity.
        /// </summary>
        public double Value
        {
            // Per-unit market price times the current quantity, so changing Quantity rescales
            // Value without a new lookup.
            get { return value * Quantity; }
        }

        /// <summary>
        /// The total value of all the ingredients required to create this component.
        /// </summary>
        public virtual double Cost
        {
            // Only leaves contribute their own price; a parent's cost is the sum of its children's
            // costs and ignores its own price.
            get
            {
                // Return the value if no sub-components are required.
                if (Components.Count == 0)
                {
                    return Value;
                }

                // Sum the costs of all sub-components.
                double totalCost = 0;
                foreach (PIObject child in Components)
                {
                    totalCost += child.Cost;
                }
                return totalCost;
            }
        }

        public IList<PIObject> Components
        {
            get { return components; }
        }

        public bool IsExpanded { get { return isExpanded; } set { isExpanded = value; } }

        /// <summary>
        /// Updates the cached value of this object with data from the market.
        /// </summary>
        public void GetValueFromMarket(ProductStatistics stat)
        {
            // A null statistic keeps the previously cached price, which is 0 for a new object.
            if (stat != null)
            {
                value = stat.ProductValue;
            }
        }

        /// <summary>
        /// Remove any saved time value.
        /// </summary>
        public void ClearTime()
        {
            // With no own time, Time reports only the slowest child, or zero for a leaf.
            timePerUnit = 0;
        }
        
        /// <summary>
        /// Quantity and per-unit time are kept; only children, price and expansion state are reset.
        /// </summary>
        internal void Clear()
        {
            components.Clear();
            value = 0.0;
            isExpanded = false;
        }

        /// <summary>
        /// The base quantity required for this component.
        /// </summary>
        private int quantity;

        /// <summary>
        /// The time taken to produce a single unit of this component.
        /// </summary>
        private double timePerUnit;

        /// <summary>
        /// Cached value of an item.
        /// </summary>
        private double value;

        /// <summary>
        /// Child subcomponents required to manufacture this.
        /// </summary>
        private IList<PIObject> components;

        private bool isExpanded;
    }
}
