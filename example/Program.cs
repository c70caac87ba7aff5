/*
 * Starts the host, prints the Commando skins with their localized names, then wears each skin in
 * turn and prints the resulting body. The skin list is read from the model's ModelSkinController
 * after Host.Start, so it shows whatever the plugin left there. The "Commando skins:" heading and
 * the two-space indent are what ConfigTests parses from this output.
 */
using System;
using System.Linq;
using RoR2;
using UnityEngine;

namespace Example
{
    // The start: the host loads the plugin, then the Commando skins are listed and each added skin,
    // then the default one, is worn in turn.
    public static class Program
    {
        public static void Main()
        {
            Host.Start();
            SkinDef[] skins = Host.CommandoModel.GetComponent<ModelSkinController>().skins;
            Console.WriteLine("Commando skins:");
            foreach (SkinDef skin in skins)
            {
                // A token with no string prints as the token itself, because
                // GetLocalizedStringByToken falls back to it.
                Console.WriteLine("  " + skin.name + ": \"" + Host.Language.GetLocalizedStringByToken(skin.nameToken) + "\"");
            }
            // With skins [default, A, B] this wears A, then B, then default, so the run ends on
            // the default skin; with only the default skin it wears just that one.
            foreach (SkinDef skin in skins.Skip(1).Append(skins[0]))
            {
                skin.Apply(Host.CommandoModel);
                PrintModel(skin);
            }
        }

        private static void PrintModel(SkinDef skin)
        {
            // CommandoMesh is added after the gun renderers, so Last picks the body.
            SkinnedMeshRenderer body = Host.CommandoModel.GetComponentsInChildren<SkinnedMeshRenderer>(true).Last();
            Console.WriteLine();
            Console.WriteLine("Wearing " + skin.name + ": body mesh " + body.sharedMesh.name + ", material " + body.sharedMaterial.name);
            Console.WriteLine("  bones: " + string.Join(", ", body.bones.Select(bone => bone.name)));
            foreach (DynamicBone dynamicBone in Host.CommandoModel.GetComponentsInChildren<DynamicBone>(true))
            {
                // The parent's name shows which bone each accessory hangs on.
                Console.WriteLine("  " + dynamicBone.name + " on " + dynamicBone.transform.parent.name + ", dynamic bone root " + dynamicBone.m_Root.name
                    + ", colliders on " + string.Join(", ", dynamicBone.m_Colliders.Select(collider => collider.transform.name)));
            }
        }
    }
}
