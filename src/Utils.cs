/*
 * Small helpers for transform trees and object names: a depth-first search by exact name, and a
 * trim of the suffix that Instantiate adds to clone names.
 */
using UnityEngine;

namespace BriteFenMods
{
    public static class Utils
    {
        //Finds the transform with that name in root's tree, root itself included
        public static Transform FindChildInTree(Transform root, string name)
        {
            // The root is checked before its children, so with repeated names the first match in
            // depth-first order wins; null means no match anywhere.
            if (root.name == name) return root;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform found = FindChildInTree(root.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        public static string RemoveCloneNaming(string name)
        {
            // The check is case-sensitive and trims one suffix only: "x(Clone)(Clone)" gives
            // "x(Clone)".
            return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - "(Clone)".Length) : name;
        }
    }
}
