/*
 * Builds a small Commando body in code and starts the plugin the way a mod loader would, so
 * Program and the tests have one model to work on. Start keeps the body, its model and a Language
 * in static properties. It creates the plugin with AddComponent, invokes its non-public Start, and
 * only then registers the body with BodyCatalog and makes the catalog available, so anything
 * waiting on availability runs with Commando already listed. BuildCommandoBody fixes a renderer
 * order that the default skin and the tests address by index, and Language is created and loaded
 * only after the plugin has started.
 */
using System.Linq;
using System.Reflection;
using RoR2;
using ThiccCommando;
using UnityEngine;

namespace Example
{
    // The host's part, as the game and BepInEx do it: the CommandoBody prefab, the plugin loaded
    // with AddComponent then Start, the body catalog made available and a language loaded.
    public static class Host
    {
        public static GameObject CommandoBody { get; private set; }
        public static GameObject CommandoModel { get; private set; }
        public static Language Language { get; private set; }

        public static void Start()
        {
            CommandoBody = BuildCommandoBody();
            // The model is the transform that BuildCommandoBody stored on the body's ModelLocator.
            CommandoModel = CommandoBody.GetComponent<ModelLocator>().modelTransform.gameObject;
            // AddComponent constructs the plugin, so the BaseUnityPlugin constructor builds its
            // Config and Logger here, and any Awake runs before the Start call below.
            ThiccCommandoPlugin plugin = new GameObject("BepInEx_Manager").AddComponent<ThiccCommandoPlugin>();
            // Start is an instance method that is not public, so it is looked up with Instance and
            // NonPublic flags and invoked with no arguments.
            typeof(ThiccCommandoPlugin).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
            // SetBodyPrefabs reads each body's ModelSkinController.skins array at this moment, so
            // it must follow the plugin's Start to see what Start left there.
            BodyCatalog.SetBodyPrefabs(new[] { CommandoBody });
            // MakeAvailable runs every queued callback once and drops it; a callback added later
            // runs at once.
            BodyCatalog.availability.MakeAvailable();
            Language = new Language();
            // LoadStrings clears the table first, so only strings set during or after this call
            // remain.
            Language.LoadStrings();
        }

        // A model whose renderers come, depth-first, guns at 0 and 3 and the body at 6, the body
        // directly under the model and skinned to the armature's bones.
        public static GameObject BuildCommandoBody()
        {
            GameObject body = new GameObject("CommandoBody");
            GameObject model = Child("mdlCommandoDualies", body.transform);
            body.AddComponent<ModelLocator>().modelTransform = model.transform;

            Transform root = Child("ROOT", Child("CommandoArmature", model.transform).transform).transform;
            Transform stomach = Child("stomach", root).transform;
            Child("head", Child("chest", stomach).transform);
            Transform pelvis = Child("pelvis", root).transform;
            Child("foot.l", Child("thigh.l", pelvis).transform);
            Child("foot.r", Child("thigh.r", pelvis).transform);

            // Guns is added after the armature, which holds no renderers, and before CommandoMesh,
            // so the guns come first in depth-first order and the body comes last.
            Transform guns = Child("Guns", model.transform).transform;
            Mesh gunMesh = new Mesh { name = "GunMesh" };
            Material gunMaterial = new Material { name = "matCommandoGun" };
            // Each side adds gun, muzzle flash and shell in that order, giving GunMesh.L 0,
            // MuzzleFlash.L 1, Shell.L 2, GunMesh.R 3, MuzzleFlash.R 4, Shell.R 5; reordering
            // these lines moves the indices 0, 3 and 6 used below.
            foreach (string side in new[] { "L", "R" })
            {
                Child("GunMesh." + side, guns).AddComponent<SkinnedMeshRenderer>().sharedMesh = gunMesh;
                Child("MuzzleFlash." + side, guns).AddComponent<Renderer>();
                Child("Shell." + side, guns).AddComponent<Renderer>();
            }
            // Being added last, this is also the last SkinnedMeshRenderer in the model, which is
            // how Program and the tests find the body.
            SkinnedMeshRenderer bodyRenderer = Child("CommandoMesh", model.transform).AddComponent<SkinnedMeshRenderer>();
            bodyRenderer.sharedMesh = new Mesh { name = "CommandoMesh" };
            // Searching from ROOT includes ROOT itself and walks depth-first, giving 9 bones:
            // ROOT, stomach, chest, head, pelvis, thigh.l, foot.l, thigh.r, foot.r.
            bodyRenderer.bones = root.gameObject.GetComponentsInChildren<Transform>(true);

            Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
            Material bodyMaterial = new Material { name = "matCommandoDualies" };
            SkinDef defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
            defaultSkin.name = "skinCommandoDefault";
            defaultSkin.nameToken = "COMMANDO_SKIN_DEFAULT_NAME";
            defaultSkin.rootObject = model;
            // The order is body, left gun, right gun, and the mesh replacements on the next line
            // follow the same order.
            defaultSkin.rendererInfos = new[] { Info(renderers[6], bodyMaterial), Info(renderers[0], gunMaterial), Info(renderers[3], gunMaterial) };
            // The casts hold because indices 6, 0 and 3 are the SkinnedMeshRenderers; each
            // replacement records the mesh the renderer has now, so wearing this skin restores it.
            defaultSkin.meshReplacements = new[] { 6, 0, 3 }.Select(index => new SkinDef.MeshReplacement { renderer = renderers[index], mesh = ((SkinnedMeshRenderer)renderers[index]).sharedMesh }).ToArray();
            // CharacterModel gets the same array object as the skin, not a copy.
            model.AddComponent<CharacterModel>().baseRendererInfos = defaultSkin.rendererInfos;
            model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
            // Before this Apply no renderer has a material; afterwards the body and both guns hold
            // theirs, which PrintModel reads by name.
            defaultSkin.Apply(model);
            return body;
        }

        /// <summary>
        /// SetParent appends the child after any existing siblings, so the order of calls sets the
        /// sibling order and the depth-first order.
        /// </summary>
        private static GameObject Child(string name, Transform parent)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }

        private static CharacterModel.RendererInfo Info(Renderer renderer, Material material)
        {
            return new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = material };
        }
    }
}
