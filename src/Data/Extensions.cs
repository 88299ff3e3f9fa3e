/*
 * Adds an ActivityUsage check that is true exactly when its required type belongs to the category
 * named "Skill".
 */
using EveAI.Product;

namespace Wellalin.PICalc.Data
{
    public static class Extensions
    {
        public static bool IsSkill(this ActivityUsage activity)
        {
            if(activity.RequiredType.Group.Category.Name == "Skill")
                return true;
            return false;
        }
    }
}
