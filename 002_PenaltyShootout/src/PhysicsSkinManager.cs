/*
 * Keeps one named JigLibX CollisionSkin for each value of the Type enum, creates them all in the
 * constructor and returns them through Get.
 */
using System.Collections.Generic;
using JigLibX.Collision;

namespace PenaltyShootout
{
    public class PhysicsSkinManager
    {
        Dictionary<Type, CollisionSkin> dictSkins = new Dictionary<Type, CollisionSkin>();
        public enum Type
        {
            Pitch,
            Goal,
            GoalLine,
            StadiumSkin
        }

        public PhysicsSkinManager()
        {
            dictSkins.Add(Type.Pitch, new CollisionSkin());
            dictSkins[Type.Pitch].Name = "Pitch";

            dictSkins.Add(Type.Goal, new CollisionSkin());
            dictSkins[Type.Goal].Name = "Goal";

            dictSkins.Add(Type.GoalLine, new CollisionSkin());
            dictSkins[Type.GoalLine].Name = "GoalLine";

            dictSkins.Add(Type.StadiumSkin, new CollisionSkin());            
            dictSkins[Type.StadiumSkin].Name = "StadiumSkin";
        }

        public CollisionSkin Get(Type type)
        {
            // Every enum member is added in the constructor, so only an out-of-range cast value
            // makes this lookup throw KeyNotFoundException.
            return dictSkins[type];
        }
    }
}
