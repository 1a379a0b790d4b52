using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenAnimationExtensions
    {
        /// <summary>
        /// Returns whether the component is of type T or derives from it.
        /// </summary>
        public static bool IsSameOrSubclassOf<T>(this Component t)
        {
            // Also true when T is an interface t implements; a null t gives false.
            return t is T;
        }
    }
}
