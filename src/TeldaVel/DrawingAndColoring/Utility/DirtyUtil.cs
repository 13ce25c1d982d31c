/*
 * A plain, non-component class with one static, parameterless method, MarkSceneDirty.
 */
using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Utility
{
    public class DirtyUtil
    {
        public static void MarkSceneDirty()
        {
        }
    }
}
