/*
 * Adds Commando skins to the game's body catalog and attaches physics-driven accessory meshes to
 * any model that one of the recognized skins is applied to. Start hooks SkinDef.Apply four times,
 * loads the embedded asset bundle, and queues BodyCatalogInit, which builds the skins chosen by
 * the two config entries. Each Apply hook first runs the original. It then either applies copies
 * of the templates in ModificationList to a newly seen model, or undoes them when some other skin
 * is applied. ModifiedObjects ties each model to what was added to it, and the stack in
 * AppliedModifications lets bone insertions be undone newest first.
 */
using BepInEx;
using BepInEx.Configuration;
using RoR2;
using BriteFenMods;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using UnityEngine;

using UnityEngine.Rendering;

namespace ThiccCommando
{
    //This attribute is required, and lists metadata for your plugin.
    [BepInPlugin("com.PrinoLor.ThiccCommando", "ThiccCommando", "2.0.0")]
    public class ThiccCommandoPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Skins the SkinDef.Apply hooks recognize; a model given any other skin has its
        /// accessories removed. The VicePress builders store their skins in SkinDef3 and SkinDef4.
        /// </summary>
        public static RoR2.SkinDef SkinDef1 { get; private set; }
        public static RoR2.SkinDef SkinDef2 { get; private set; }
        public static RoR2.SkinDef SkinDef3 { get; private set; }
        public static RoR2.SkinDef SkinDef4 { get; private set; }
        /// <summary>
        /// Accessory templates that PrepareModifications fills in and adds to ModificationList;
        /// models never receive these objects directly, only copies of them.
        /// </summary>
        private Modification Buckle;
        private Modification Buldge;
        private Modification Butt;
        private Modification Collar;
        private Modification Holsters;
        private Modification TubeBase;

        /// <summary>
        /// Application order of the templates; ApplySkinModifications walks it front to back for
        /// every newly recorded model.
        /// </summary>
        private static List<Modification> ModificationList = new List<Modification> { };
        /// <summary>
        /// Maps each model object to everything added to it; keys can become destroyed Unity
        /// objects and are pruned by RemoveInvalidModelObjects at the start of every hooked Apply.
        /// </summary>
        private static Dictionary<GameObject, AppliedModifications> ModifiedObjects = new Dictionary<GameObject, AppliedModifications>();
        private static GameObject LastModelObject;
        /// <summary>
        /// Loaded once in Start, before ReplaceShaders, PrepareModifications and the skin builders
        /// read materials, meshes, icons and prefabs from it.
        /// </summary>
        private static AssetBundle assetBundle;

        /// <summary>
        /// Holds both template settings (prefab, parent bone name, DynamicBone data) and the state
        /// of one applied copy (instance, armature, bone range, created components), which is why
        /// each model gets its own copy.
        /// </summary>
        class Modification
        {
            public string prefabpath;
            public string bodyname;
            public string parentname;
            public GameObject prefab;
            /// <summary>
            /// True splices the accessory's bones into the body's skinned renderers and records it
            /// on the stack; false only moves the accessory's armature onto the parent bone.
            /// </summary>
            public bool affectsbasemodel;
            public DynamicBoneData dynamicBoneData;
            /// <summary>
            /// Start index and length of the bones this copy inserted into the base renderers' bone
            /// list; clearModification removes exactly this range.
            /// </summary>
            public int boneIndex;
            public int boneCount;
            /// <summary>
            /// The instantiated prefab; inst_armature is the same object for base-model accessories
            /// but a separate, reparented child otherwise.
            /// </summary>
            public GameObject instance;
            public GameObject inst_armature;
            public DynamicBone inst_dynamicBone;
            /// <summary>
            /// Replaced with a fresh list in ApplyModification, so copies made by Copy do not keep
            /// sharing the template's list.
            /// </summary>
            public List<DynamicBoneCollider> inst_DB_colliders = new List<DynamicBoneCollider>();
            public Modification(string PrefabPath, string ParentName, string BodyName, bool AffectsBaseModel, AssetBundle assetBundle)
            {
                bodyname = BodyName;
                prefabpath = PrefabPath;
                parentname = ParentName;
                affectsbasemodel = AffectsBaseModel;
                // A missing prefab is only logged here; construction continues, and the failure
                // surfaces when ApplyModification instantiates it inside the hook's try/catch.
                prefab = assetBundle.LoadAsset<GameObject>(prefabpath);
                if (prefab == null)
                {
                    Debug.Log("Asset at " + PrefabPath + " was not loaded");
                }
            }
            /// <summary>
            /// Shallow copy: prefab and dynamicBoneData stay shared with the template, while the
            /// per-model fields are overwritten by ApplyModification.
            /// </summary>
            public Modification Copy()
            {
                return (Modification)MemberwiseClone();
            }
        }
        /// <summary>
        /// Record for one model. Base-model accessories are in both collections: the stack gives
        /// removal order, the list holds every applied accessory.
        /// </summary>
        class AppliedModifications
        {
            public Stack<Modification> BaseModelModifications = new Stack<Modification>();
            public List<Modification> OtherModifications = new List<Modification>();
            public AppliedModifications()
            {
            }
        }
        /// <summary>
        /// Settings copied field by field onto a DynamicBone when an accessory is applied; root and
        /// exclusions are bone names, resolved against the instantiated accessory at that time.
        /// </summary>
        class DynamicBoneData
        {
            /// <summary>
            /// Name of the chain's root, searched for under the accessory's armature.
            /// </summary>
            public string    m_Root;
            public float     m_Damping;
            public AnimationCurve    m_DampingDistrib;
            public float     m_Elasticity;
            public AnimationCurve    m_ElasticityDistrib;
            public float     m_Stiffness;
            public AnimationCurve    m_StiffnessDistrib;
            public float     m_Inert;
            public AnimationCurve    m_InertDistrib;
            public float     m_Radius;
            public AnimationCurve    m_RadiusDistrib;
            public float     m_EndLength;
            public Vector3   m_EndOffset;
            public Vector3   m_Gravity;
            public Vector3   m_Force;
            /// <summary>
            /// Collider descriptions; each becomes a DynamicBoneCollider component on a body bone.
            /// </summary>
            public List<DynamicBoneColliderData> m_Colliders;
            /// <summary>
            /// Names searched under the resolved root; names that resolve to nothing are logged and
            /// skipped.
            /// </summary>
            public List<string>  m_Exclusions;
            public DynamicBone.FreezeAxis    m_FreezeAxis;

            public DynamicBoneData(string root, float damping, AnimationCurve damping_dist, float elasticity, AnimationCurve elasticity_dist, float stiffness, AnimationCurve stiffness_dist, float inert, AnimationCurve inert_dist, float radius, AnimationCurve radius_dist, float end_length, Vector3 end_offset, Vector3 gravity, Vector3 force, List<DynamicBoneColliderData> colliders, List<string> exclusions, DynamicBone.FreezeAxis freeze_axis)
            {
                m_Root = root;
                m_Damping = damping;
                m_DampingDistrib = damping_dist;
                m_Elasticity = elasticity;
                m_ElasticityDistrib = elasticity_dist;
                m_Stiffness= stiffness;
                m_StiffnessDistrib= stiffness_dist;
                m_Inert= inert;
                m_InertDistrib = inert_dist;
                m_Radius= radius;
                m_RadiusDistrib = radius_dist;
                m_EndLength = end_length;
                m_EndOffset= end_offset;
                m_Gravity = gravity;
                m_Force= force;
                m_Colliders = colliders;
                m_Exclusions= exclusions;
                m_FreezeAxis = freeze_axis;
            }
        }
        /// <summary>
        /// Collider description whose parent name is searched in the whole model tree, so colliders
        /// can sit on body bones such as pelvis, head or the feet.
        /// </summary>
        class DynamicBoneColliderData
        {
            public string m_parent_name;

            public DynamicBoneCollider.Direction m_Direction;
            
            public Vector3 m_Center;
            
            public DynamicBoneCollider.Bound m_Bound;
                
            public float m_Radius;
            
            public float m_Height;

            public DynamicBoneColliderData(string parent_name, DynamicBoneCollider.Direction direction, Vector3 Center, DynamicBoneCollider.Bound bound, float radius, float heaight)
            {
                m_parent_name = parent_name;
                m_Direction = direction;
                m_Center = Center;
                m_Bound = bound;
                m_Radius = radius;
                m_Height = heaight;
            }
        }
        /// <summary>
        /// Runs after the original Apply. It removes any accessories when the skin is not a
        /// recognized one, and adds them to a model seen for the first time. Errors are logged and
        /// swallowed so a failed accessory never breaks skin application.
        /// </summary>
        private static void SkinDefApply1(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
        {
            orig(self, modelObject);
            RemoveInvalidModelObjects();
            ThiccCommandoPlugin.AppliedModifications ThicnessAdded;
            ModifiedObjects.TryGetValue(modelObject, out ThicnessAdded);
            try
            {
                // Any skin other than the four stored ones strips whatever this plugin added to
                // the model, then stops.
                if (self != SkinDef1 && self != SkinDef2 && self != SkinDef3 && self != SkinDef4)
                {
                    if (ThicnessAdded != null) 
                    {
                        ClearSkinModifications(modelObject, ThicnessAdded);
                    }
                    return;
                }
                // A model already recorded is left as is, so switching between two recognized
                // skins keeps the existing accessories, and later hook passes within the same
                // Apply call add nothing twice.
                if (ThicnessAdded == null)
                {
                    ThiccCommandoPlugin.AppliedModifications Apply = new ThiccCommandoPlugin.AppliedModifications();
                    // Recorded before applying, so if applying throws partway the model stays
                    // recorded with what was added so far, and later passes treat it as done.
                    ModifiedObjects.Add(modelObject, Apply);
                    ApplySkinModifications(modelObject, Apply);
                }
            }
            catch (Exception error)
            {
                ThiccCommandoPlugin.InstanceLogger.LogWarning("An error occured while adding accessories to a skin");
                ThiccCommandoPlugin.InstanceLogger.LogError(error);
            }
        }
        /// <summary>
        /// Same body as SkinDefApply1. The four hooks nest around one another on SkinDef.Apply, so
        /// one Apply call reaches this logic once per hook, and the pass that runs first after the
        /// original does the work.
        /// </summary>
        private static void SkinDefApply2(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
        {
            orig(self, modelObject);
            RemoveInvalidModelObjects();
            
            ThiccCommandoPlugin.AppliedModifications ThicnessAdded;
            ModifiedObjects.TryGetValue(modelObject, out ThicnessAdded);
            try
            {
                if (self != SkinDef1 && self != SkinDef2 && self != SkinDef3 && self != SkinDef4)
                {
                    if (ThicnessAdded != null)
                    {
                        ClearSkinModifications(modelObject, ThicnessAdded);
                    }
                    return;
                }
                if (ThicnessAdded == null)
                {
                    ThiccCommandoPlugin.AppliedModifications Apply = new ThiccCommandoPlugin.AppliedModifications();
                    ModifiedObjects.Add(modelObject, Apply);
                    ApplySkinModifications(modelObject, Apply);
                }
            }
            catch (Exception error)
            {
                ThiccCommandoPlugin.InstanceLogger.LogWarning("An error occured while adding accessories to a skin");
                ThiccCommandoPlugin.InstanceLogger.LogError(error);
            }
        }
        /// <summary>
        /// Third copy of the same hook logic; see SkinDefApply1 for the branch rules.
        /// </summary>
        private static void SkinDefApply3(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
        {
            orig(self, modelObject);
            RemoveInvalidModelObjects();
            ThiccCommandoPlugin.AppliedModifications ThicnessAdded;
            ModifiedObjects.TryGetValue(modelObject, out ThicnessAdded);
            try
            {
                if (self != SkinDef1 && self != SkinDef2 && self != SkinDef3 && self != SkinDef4)
                {
                    if (ThicnessAdded != null)
                    {
                        ClearSkinModifications(modelObject, ThicnessAdded);
                    }
                    return;
                }
                if (ThicnessAdded == null)
                {
                    ThiccCommandoPlugin.AppliedModifications Apply = new ThiccCommandoPlugin.AppliedModifications();
                    ModifiedObjects.Add(modelObject, Apply);
                    ApplySkinModifications(modelObject, Apply);
                }
            }
            catch (Exception error)
            {
                ThiccCommandoPlugin.InstanceLogger.LogWarning("An error occured while adding accessories to a skin");
                ThiccCommandoPlugin.InstanceLogger.LogError(error);
            }
        }
        /// <summary>
        /// Fourth copy of the same hook logic; see SkinDefApply1 for the branch rules.
        /// </summary>
        private static void SkinDefApply4(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
        {
            orig(self, modelObject);
            RemoveInvalidModelObjects();
            ThiccCommandoPlugin.AppliedModifications ThicnessAdded;
            ModifiedObjects.TryGetValue(modelObject, out ThicnessAdded);

            try
            {
                if (self != SkinDef1 && self != SkinDef2 && self != SkinDef3 && self != SkinDef4)
                {
                    if (ThicnessAdded != null)
                    {
                        ClearSkinModifications(modelObject, ThicnessAdded);
                    }
                    return;
                }
                if (ThicnessAdded == null)
                {
                    ThiccCommandoPlugin.AppliedModifications Apply = new ThiccCommandoPlugin.AppliedModifications();
                    ModifiedObjects.Add(modelObject, Apply);
                    ApplySkinModifications(modelObject, Apply);
                }
            }
            catch (Exception error)
            {
                ThiccCommandoPlugin.InstanceLogger.LogWarning("An error occured while adding accessories to a skin");
                ThiccCommandoPlugin.InstanceLogger.LogError(error);
            }
        }
        /// <summary>
        /// Drops entries whose model object has been destroyed, so a new model is never confused
        /// with stale state and the dictionary does not grow across scenes.
        /// </summary>
        private static void RemoveInvalidModelObjects()
        {
            // Destroyed Unity objects compare false in a bool context, which is what the filter
            // tests; ToList takes a snapshot because removing from the dictionary while
            // enumerating its Keys would throw.
            foreach (GameObject obj in ModifiedObjects.Keys.Where(el => !el).ToList())
            {
                ModifiedObjects.Remove(obj);
            }
        }
        /// <summary>
        /// Undoes every accessory recorded for the model and drops its entry. Example of why the
        /// stack matters: if A inserted 3 bones at 10 and B then inserted 2 at 5, A's bones now sit
        /// at 12–14; removing B's 5–6 first puts A back at 10–12, matching A's recorded boneIndex.
        /// </summary>
        private static void ClearSkinModifications(GameObject modelObject, AppliedModifications modifications)
        {
            //Remove the modifications that affect the base model later to remove conflicts with indexing
            while (modifications.BaseModelModifications.Count != 0)
            {
                Modification Modification = modifications.BaseModelModifications.Pop();
                clearModification(Modification, modelObject, modifications);
            }
            // clearModification removes the item it is given from this list, which is what moves
            // this loop forward; base-model items were already removed by the loop above.
            while (modifications.OtherModifications.Count != 0)
            {
                clearModification(modifications.OtherModifications[0], modelObject, modifications);
            }
            // Removing the entry lets a later recognized skin apply the accessories again from
            // scratch.
            ModifiedObjects.Remove(modelObject);
        }
        /// <summary>
        /// Applies a fresh copy of each template in ModificationList order; the model's
        /// CharacterModel is fetched once and shared by every call.
        /// </summary>
        private static void ApplySkinModifications(GameObject modelObject, AppliedModifications modifications)
        {
            CharacterModel characterModel = modelObject.GetComponent<CharacterModel>();
            LastModelObject = modelObject;
            foreach (Modification modification in ModificationList)
            {
                // Copying keeps per-model state out of the shared template, so several Commando
                // models can carry the same accessories at once.
                ApplyModification(modelObject, characterModel, modification.Copy(), modifications);
            }
        }
        /// <summary>
        /// Instantiates one accessory on the model, wires a DynamicBone with its colliders and
        /// exclusions, and registers the accessory's renderers with CharacterModel. Base-model
        /// accessories also splice their bones into the body renderers, so their mesh can be
        /// skinned against the body skeleton.
        /// </summary>
        private static void ApplyModification(GameObject modelObject, CharacterModel characterModel, Modification modification, AppliedModifications modifications)
        {
            // Parent bone found by name anywhere under the model; both branches attach to it.
            Transform parent = BriteFenMods.Utils.FindChildInTree(modelObject.transform, modification.parentname);
            GameObject instance;

            if (modification.affectsbasemodel)
            {
                // Passing false keeps the prefab's local position, rotation and scale relative to
                // the bone rather than its world placement.
                instance = GameObject.Instantiate(modification.prefab, parent, false);
                instance.name = Utils.RemoveCloneNaming(instance.name);
                modification.instance = instance;
                // Here the whole instance serves as the armature, so the DynamicBone root lookup
                // and destruction go through the same object.
                modification.inst_armature = instance;

                SkinnedMeshRenderer[] skinnedMeshRenderers = GetBaseSkinRenderers(modelObject);
                // Every base renderer is given this one list taken from the first, so they must
                // share a bone order. With no base renderer, indexing [0] throws and the hook's
                // catch logs it.
                List<Transform> BoneList = skinnedMeshRenderers[0].bones.ToList();

                // SkinnedMeshRenderer.bones is matched to mesh bone weights by position, so the
                // new bones go right after the parent bone's subtree. Example: with 40 bones and
                // index 12, a 3-bone accessory takes 12–14, and old bones 12–39 move to 15–42.
                int bone_index = FindBoneIndex2(parent, BoneList);
                Transform[] bone_array = BoneArrayBuilder(modification.instance.transform);
                BoneList.InsertRange(bone_index, bone_array);
                // Recorded so clearModification can remove exactly this range later.
                modification.boneIndex = bone_index;
                modification.boneCount = bone_array.Length;

                // A fresh array is assigned to each renderer; editing the array returned by the
                // bones getter would not change the renderer.
                foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
                {
                    skinnedMeshRenderer.bones = BoneList.ToArray();
                }
                // Pushed so clearing pops it before any accessory applied earlier, undoing bone
                // insertions in reverse order.
                modifications.BaseModelModifications.Push(modification);
            }
            else
            {
                // Non-base accessories are created under the model root; only their armature is
                // then moved onto the bone, leaving the rest of the instance at the root.
                instance = GameObject.Instantiate(modification.prefab, modelObject.transform, false);
                instance.name = Utils.RemoveCloneNaming(instance.name);
                modification.instance = instance;

                // GetArmature returns null when no object's name contains armature; SetParent then
                // throws and the hook logs the error.
                Transform armature = GetArmature(instance);
                armature.SetParent(parent, false);
                modification.inst_armature = armature.gameObject;
            }
            // Both branches end with instance set, which the DynamicBone and renderer steps below
            // read.
            modification.instance = instance;

            // The DynamicBone sits on the instance in both branches, while its root is looked up
            // under inst_armature, which for non-base accessories lives under the bone rather than
            // under the instance.
            DynamicBone dynamicBone = modification.instance.AddComponent<DynamicBone>();
            modification.inst_dynamicBone = dynamicBone;

            List<DynamicBoneCollider> colliders = new List<DynamicBoneCollider>();
            // Each collider is a new component on the named body bone, not on the accessory, so
            // destroying the accessory alone would leave it behind; clearModification destroys
            // them from inst_DB_colliders.
            foreach (DynamicBoneColliderData data in modification.dynamicBoneData.m_Colliders)
            {
                Transform MyParent = Utils.FindChildInTree(modelObject.transform, data.m_parent_name);
                DynamicBoneCollider col = MyParent.gameObject.AddComponent<DynamicBoneCollider>();
                col.m_Direction = data.m_Direction;
                col.m_Center = data.m_Center;
                col.m_Bound = data.m_Bound;
                col.m_Radius = data.m_Radius;
                col.m_Height = data.m_Height;
                colliders.Add(col);
            }
            modification.inst_DB_colliders = colliders;

            // The root is searched only under the armature, so a matching name elsewhere in the
            // body is not picked up.
            Transform db_root = Utils.FindChildInTree(modification.inst_armature.transform, modification.dynamicBoneData.m_Root);
            
            dynamicBone.m_Root = db_root;
            dynamicBone.m_Damping = modification.dynamicBoneData.m_Damping;
            dynamicBone.m_DampingDistrib = modification.dynamicBoneData.m_DampingDistrib;
            dynamicBone.m_Elasticity = modification.dynamicBoneData.m_Elasticity;
            dynamicBone.m_ElasticityDistrib = modification.dynamicBoneData.m_ElasticityDistrib;
            dynamicBone.m_Stiffness = modification.dynamicBoneData.m_Stiffness;
            dynamicBone.m_StiffnessDistrib = modification.dynamicBoneData.m_StiffnessDistrib;
            dynamicBone.m_Inert = modification.dynamicBoneData.m_Inert;
            dynamicBone.m_InertDistrib = modification.dynamicBoneData.m_InertDistrib;
            dynamicBone.m_Radius = modification.dynamicBoneData.m_Radius;
            dynamicBone.m_RadiusDistrib = modification.dynamicBoneData.m_RadiusDistrib;
            dynamicBone.m_EndLength = modification.dynamicBoneData.m_EndLength;
            dynamicBone.m_EndOffset = modification.dynamicBoneData.m_EndOffset;
            dynamicBone.m_Gravity = modification.dynamicBoneData.m_Gravity;
            dynamicBone.m_Force = modification.dynamicBoneData.m_Force;
            dynamicBone.m_Colliders = colliders;

            // A new list is built from names, so one missing exclusion is logged and skipped
            // rather than aborting the whole accessory.
            dynamicBone.m_Exclusions = new List<Transform>();
            foreach (string excluded_transform in modification.dynamicBoneData.m_Exclusions)
            {
                Transform exclusio_tranform = BriteFenMods.Utils.FindChildInTree(db_root, excluded_transform);
                if (exclusio_tranform != null)
                    dynamicBone.m_Exclusions.Add(exclusio_tranform);
                else
                    Debug.Log("Tried to exclude a transform that could not be found");
            }

            dynamicBone.m_FreezeAxis = modification.dynamicBoneData.m_FreezeAxis;
        
            // Every skinned renderer under the instance, inactive ones included, is appended to
            // CharacterModel.baseRendererInfos with its own shared material as default.
            SkinnedMeshRenderer[] skinnedmeshrenderers = instance.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // Grows the array by the renderer count first; the loop then fills only the new tail,
            // leaving existing entries untouched. Zero renderers leave the length unchanged.
            Array.Resize(ref characterModel.baseRendererInfos, characterModel.baseRendererInfos.Length + skinnedmeshrenderers.Length);
            if (skinnedmeshrenderers.Length > 0)
            {
                int itr_max = skinnedmeshrenderers.Length;
                foreach (SkinnedMeshRenderer renderer in skinnedmeshrenderers)
                {
                    // itr_max counts down from the renderer count, so both indexes walk forward
                    // together. Example: 6 existing infos and 2 renderers give length 8; the first
                    // pass writes slot 8-2=6 from renderer 0, the second writes slot 7 from
                    // renderer 1.
                    characterModel.baseRendererInfos[characterModel.baseRendererInfos.Length - itr_max] = new CharacterModel.RendererInfo
                    {
                        renderer = skinnedmeshrenderers[skinnedmeshrenderers.Length - itr_max],
                        ignoreOverlays = false,
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        defaultMaterial = renderer.sharedMaterial
                    };
                    itr_max -= 1;
                }
            }
            // Both kinds end up in this list, so clearModification can always remove from it;
            // base-model accessories are also on the stack.
            modifications.OtherModifications.Add(modification);
        }
        /// <summary>
        /// Undoes one ApplyModification: body-bone colliders, the spliced bone range, the renderer
        /// infos, then the created objects, and finally takes the accessory out of
        /// OtherModifications. ClearSkinModifications supplies the order that keeps bone ranges
        /// valid.
        /// </summary>
        private static void clearModification(Modification modification, GameObject modelObject, AppliedModifications modifications)
        {
            foreach (DynamicBoneCollider col in modification.inst_DB_colliders) {
                GameObject.Destroy(col);
            }

            if (modification.affectsbasemodel)
            {
                SkinnedMeshRenderer[] skinnedMeshRenderers = GetBaseSkinRenderers(modelObject);
                List<Transform> list = skinnedMeshRenderers[0].bones.ToList();
                // Relies on boneIndex still pointing at this accessory's bones, which holds only
                // after every later insertion has been removed; popping the stack provides that.
                list.RemoveRange(modification.boneIndex, modification.boneCount);
                foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
                {
                    skinnedMeshRenderer.bones = list.ToArray();
                }
            }

            CharacterModel characterModel = modelObject.GetComponent<CharacterModel>();
            SkinnedMeshRenderer[] skinnedmeshrenderers = modification.instance.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // Keeps every renderer info except those whose renderer belongs to this instance; the
            // renderers are gathered before the Destroy calls below.
            characterModel.baseRendererInfos = characterModel.baseRendererInfos.Where(info => !skinnedmeshrenderers.Contains(info.renderer)).ToArray();
            GameObject.Destroy(modification.inst_dynamicBone);
            // For non-base accessories the armature was moved out of the instance onto a body
            // bone, so it has to be destroyed on its own.
            GameObject.Destroy(modification.inst_armature);
            GameObject.Destroy(modification.instance);
            // A failed removal is logged; it also means ClearSkinModifications would find the same
            // item at index 0 again.
            if(!modifications.OtherModifications.Remove(modification))
                InstanceLogger.LogError("Skin Modification was not removed");
        }

        private static int FindBoneIndex(Transform targetBone, List<Transform> BoneList)
        {
            if(targetBone.parent.name.Contains("Armature")) return BoneList.Count;
            Transform parent = targetBone.parent;
            int index = targetBone.GetSiblingIndex();
            int childCount = parent.childCount;
            if (index == childCount - 1)
            {
                return FindBoneIndex(targetBone.parent, BoneList);
            }
            Transform nextBone = targetBone.parent.GetChild(index + 1);
            int x = BoneList.FindIndex(bone => bone == nextBone);
            if(x == -1)
            {
                FindBoneIndex(nextBone, BoneList);
            }
            return x;
        }

        /// <summary>
        /// Returns where bones hung under targetBone belong in BoneList: the first index after
        /// targetBone whose bone lies outside its subtree. Example with [ROOT, pelvis, stomach,
        /// chest, thigh.l] and target stomach: chest's parent is the target, so it is marked
        /// inside; thigh.l's parent pelvis is outside and 4 &gt; 2, so 4 is returned. If no such
        /// bone follows, or the target is absent, Count appends at the end.
        /// </summary>
        private static int FindBoneIndex2(Transform targetBone, List<Transform> BoneList)
        {
            Dictionary<Transform, bool> UsedBones = new Dictionary<Transform, bool>();
            // Stands for "target not yet seen"; until it is replaced by the target's index, no
            // outside bone can trigger a return.
            int TriggerPoint = 99999;

            for (int i = 0; i < BoneList.Count; i++)
            {
                Transform transform = BoneList[i];
                // A bone named ROOT is recorded as outside whatever its parent, seeding the walk
                // so its children can be classified.
                if (transform.name == "ROOT")
                {
                    UsedBones.Add(transform, false);
                    continue;
                }
                if (transform == targetBone)
                {
                    TriggerPoint = i;
                }
                // Direct children of the target are marked inside; deeper descendants inherit the
                // mark from their recorded parent below.
                Transform _parent = transform.parent;
                if (_parent == targetBone)
                {
                    UsedBones.Add(transform, true);
                    continue;
                }
                
                // Only bones whose parent was already recorded are classified. A bone under an
                // unrecorded parent is skipped and never recorded, so its whole subtree is skipped
                // too.
                if (UsedBones.ContainsKey(_parent))
                {
                    if (UsedBones[_parent])
                        UsedBones.Add(transform, true);
                    else
                    {
                        UsedBones.Add(transform, false);
                        // The first outside bone after the target marks the end of the target's
                        // subtree in list order.
                        if (i > TriggerPoint)
                        {
                            return i;
                        }
                    }
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return BoneList.Count;
        }
        /// <summary>
        /// Base renderers are those whose object is a direct child of the model root, inactive ones
        /// included; renderers on accessories nested under bones are left out.
        /// </summary>
        private static SkinnedMeshRenderer[] GetBaseSkinRenderers(GameObject modelObject)
        {
            SkinnedMeshRenderer[] allSkinnedMeshRenderers = modelObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            List<SkinnedMeshRenderer> skinnedMeshRenderers = new List<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in allSkinnedMeshRenderers)
            {
                if (skinnedMeshRenderer.transform.parent == modelObject.transform)
                {
                    skinnedMeshRenderers.Add(skinnedMeshRenderer);
                }
            }
            return skinnedMeshRenderers.ToArray();
        }
        /// <summary>
        /// Collects the accessory's bones in depth-first pre-order, the order in which they are
        /// spliced into the renderer bones.
        /// </summary>
        private static Transform[] BoneArrayBuilder(Transform NewBoneRoot)
        {
            List<Transform> NewBoneList = new List<Transform>();
            BoneArrayBuilderHelper(NewBoneRoot, NewBoneList);
            return NewBoneList.ToArray();
        }

        /// <summary>
        /// Objects whose name ends in _end are left out, but their children are still visited and
        /// kept.
        /// </summary>
        private static void BoneArrayBuilderHelper(Transform parent, List<Transform> list)
        {
            if (!parent.name.EndsWith("_end")) list.Add(parent);
            for (int i = 0; i < parent.childCount; i++)
            {
                BoneArrayBuilderHelper(parent.GetChild(i), list);
            }
        }

        /// <summary>
        /// Depth-first search, starting with obj itself, for the first object whose lowercased name
        /// contains armature; returns null if there is none.
        /// </summary>
        private static Transform GetArmature(GameObject obj)
        {
            return GetArmatureHelper(obj);
        }
        private static Transform GetArmatureHelper(GameObject obj)
        {
            if (obj.name.ToLower().Contains("armature")) { 
                return obj.transform;
            }
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                Transform check = GetArmatureHelper(obj.transform.GetChild(i).gameObject);
                if(check) return check;
            }
            return null;
        }
        /// <summary>
        /// Read once in BodyCatalogInit: 1 adds the ThiccCommando skin, 2 the ThiccCommandoAlt
        /// skin, and any other value adds neither.
        /// </summary>
        public static ConfigEntry<int> DefaultSkinChestPiece { get; set; }
        /// <summary>
        /// Read once in BodyCatalogInit: 1 adds VicePressNormie, 2 adds VicePress, and any other
        /// value adds neither.
        /// </summary>
        public static ConfigEntry<int> MasteryThiccness { get; set; }
        internal static ThiccCommandoPlugin Instance { get; private set; }
        /// <summary>
        /// Null-conditional, so it yields null until Awake has set Instance.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;
        /// <summary>
        /// The asset bundle must be loaded before ReplaceShaders, PrepareModifications and the skin
        /// builders read from it, and both config entries must be bound before BodyCatalogInit
        /// reads them.
        /// </summary>
        private void Start()
        {
            // Hooked first. Until the skins are built the four stored SkinDefs are null, so an
            // early Apply only prunes stale entries and runs the original.
            HookSkinDefApply();
            DefaultSkinChestPiece = base.Config.Bind<int>("DefaultSkin ChestPiece", "Choose what ChestPiece you would like to use for the DefaultSkin", 1, "1) Default / 2) JetPack");
            MasteryThiccness = base.Config.Bind<int>("Mastery Thiccness", "Option for those who wants some more thiccnes", 1, "1) Normie / 2) Default Thiccness");
            // The bundle ships as a resource embedded in this assembly and is read by its manifest
            // name.
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ThiccCommando.prinolorthicccommando"))
            {
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }
            // Skins can only be added once BodyCatalog can find the Commando body prefab, so
            // building waits until the catalog is available.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // Hooks Language.LoadStrings so the skin name tokens get display text each time
            // strings are loaded.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));
            ReplaceShaders();
            // Fills ModificationList; before this runs, ApplySkinModifications has nothing to
            // apply.
            PrepareModifications();
        }
        /// <summary>
        /// Unity calls Awake before Start, so Instance, and with it InstanceLogger, exists before
        /// any hook or builder can log.
        /// </summary>
        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Installs four identical hooks on SkinDef.Apply. Each new hook wraps the one before it,
        /// so a single Apply runs the original once and the post-original logic four times.
        /// Instance is set here as well as in Awake.
        /// </summary>
        void HookSkinDefApply()
        {
            Instance = this;
            new Hook(typeof(SkinDef).GetMethod("Apply"), new Action<Action<SkinDef, GameObject>, SkinDef, GameObject>(SkinDefApply1)).Apply();
            new Hook(typeof(SkinDef).GetMethod("Apply"), new Action<Action<SkinDef, GameObject>, SkinDef, GameObject>(SkinDefApply2)).Apply();
            new Hook(typeof(SkinDef).GetMethod("Apply"), new Action<Action<SkinDef, GameObject>, SkinDef, GameObject>(SkinDefApply3)).Apply();
            new Hook(typeof(SkinDef).GetMethod("Apply"), new Action<Action<SkinDef, GameObject>, SkinDef, GameObject>(SkinDefApply4)).Apply();

        }

        /// <summary>
        /// Builds the six accessory templates, all for CommandoBody and all affecting the base
        /// model, each with its own DynamicBone settings, then fixes the order in which they are
        /// applied.
        /// </summary>
        void PrepareModifications()
        {
            Buckle = new Modification("buckleBase.prefab", "stomach", "CommandoBody", true, assetBundle);
            // Arguments follow the DynamicBoneData constructor: root name, then damping,
            // elasticity, stiffness, inert and radius, each followed by a null distribution curve,
            // then end length, end offset, gravity, force, colliders, exclusions and freeze axis.
            // Buckle gets damping 0.3, elasticity 0.1, stiffness 0.1, inert 0.8 and radius 0, plus
            // an X-axis collider on pelvis with radius 0.2 and height 0.65.
            Buckle.dynamicBoneData = new DynamicBoneData(
                "buckleBase",
                0.3f,
                null,
                0.1f,
                null,
                0.1f,
                null,
                0.8f,
                null,
                0,
                null,
                0,
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new List<DynamicBoneColliderData> 
                {
                    new DynamicBoneColliderData(
                        "pelvis",
                        DynamicBoneCollider.Direction.X,
                        new Vector3(0,0,0.01f),
                        DynamicBoneCollider.Bound.Outside,
                        0.2f,
                        0.65f
                    )
                },
                new List<string>(),
                DynamicBone.FreezeAxis.None
                );
            // Buldge has no colliders, so only its own settings shape its motion: damping 0.05,
            // elasticity 0.3, stiffness 0.1, inert 0.5.
            Buldge = new Modification("buldgeBase.prefab", "pelvis", "CommandoBody", true, assetBundle);
            Buldge.dynamicBoneData = new DynamicBoneData(
                "buldgeBase",
                0.05f,
                null,
                0.3f,
                null,
                0.1f,
                null,
                0.5f,
                null,
                0,
                null,
                0,
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new List<DynamicBoneColliderData>{},
                new List<string>(),
                DynamicBone.FreezeAxis.None
                );
            // Butt: damping 0, elasticity 0.2, stiffness 0.9, inert 0.5, with one collider on each
            // foot, each radius 0.15 and height 0, offset slightly along X.
            Butt = new Modification("buttBase.prefab", "pelvis", "CommandoBody", true, assetBundle);
            Butt.dynamicBoneData = new DynamicBoneData(
                "buttBase",
                0,
                null,
                0.2f,
                null,
                0.9f,
                null,
                0.5f,
                null,
                0,
                null,
                0,
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new List<DynamicBoneColliderData>
                {
                    new DynamicBoneColliderData(
                        "foot.l",
                        DynamicBoneCollider.Direction.X,
                        new Vector3(0.03f,0,0),
                        DynamicBoneCollider.Bound.Outside,
                        0.15f,
                        0f
                    ),
                    new DynamicBoneColliderData(
                        "foot.r",
                        DynamicBoneCollider.Direction.X,
                        new Vector3(-0.02f,0,0),
                        DynamicBoneCollider.Bound.Outside,
                        0.15f,
                        0f
                    )
                },
                new List<string> { },
                DynamicBone.FreezeAxis.None
                );
            // Collar hangs off chest but collides with a Y-axis collider on head, centered 0.11
            // up, radius 0.15, height 0.5.
            Collar = new Modification("collarBase.prefab", "chest", "CommandoBody", true, assetBundle);
            Collar.dynamicBoneData = new DynamicBoneData(
                "collarBase",
                0.3f,
                null,
                0.6f,
                null,
                0.8f,
                null,
                0.75f,
                null,
                0,
                null,
                0,
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new List<DynamicBoneColliderData>
                {
                    new DynamicBoneColliderData(
                        "head",
                        DynamicBoneCollider.Direction.Y,
                        new Vector3(0f, 0.11f, 0),
                        DynamicBoneCollider.Bound.Outside,
                        0.15f,
                        0.5f
                    )
                },
                new List<string> { },
                DynamicBone.FreezeAxis.None
                );
            // Holsters shares Buckle's stomach parent and pelvis collider values but is stiffer,
            // with stiffness 0.55 against 0.1.
            Holsters = new Modification("holsterBase.prefab", "stomach", "CommandoBody", true, assetBundle);
            Holsters.dynamicBoneData = new DynamicBoneData(
                "holsterBase",
                0.3f,
                null,
                0.1f,
                null,
                0.55f,
                null,
                0.6f,
                null,
                0,
                null,
                0,
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new List<DynamicBoneColliderData>
                {
                    new DynamicBoneColliderData(
                        "pelvis",
                        DynamicBoneCollider.Direction.X,
                        new Vector3(0,0,0.01f),
                        DynamicBoneCollider.Bound.Outside,
                        0.2f,
                        0.65f
                    )
                },
                new List<string> { },
                DynamicBone.FreezeAxis.None
                );
            // TubeBase is parented to head and reuses Collar's head collider values, with
            // stiffness and inert both 0.75.
            TubeBase = new Modification("tubeBase.prefab", "head", "CommandoBody", true, assetBundle);
            TubeBase.dynamicBoneData = new DynamicBoneData(
                "tubeBase",
                0.2f,
                null,
                0.1f,
                null,
                0.75f,
                null,
                0.75f,
                null,
                0,
                null,
                0,
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 0),
                new List<DynamicBoneColliderData>
                {
                    new DynamicBoneColliderData(
                        "head",
                        DynamicBoneCollider.Direction.Y,
                        new Vector3(0f, 0.11f, 0),
                        DynamicBoneCollider.Bound.Outside,
                        0.15f,
                        0.5f
                    )
                },
                new List<string> { },
                DynamicBone.FreezeAxis.None
                );
            // List order is application order: each base-model insertion index is computed on a
            // bone list that already holds the earlier accessories' bones, and clearing pops them
            // in reverse.
            ModificationList.Add(TubeBase);
            ModificationList.Add(Collar);
            ModificationList.Add(Holsters);
            ModificationList.Add(Buckle);
            ModificationList.Add(Butt);
            ModificationList.Add(Buldge);
        }

        /// <summary>
        /// Loads the two skin materials from the bundle and gives each a shader looked up by name
        /// at runtime; the list keeps references to the edited materials.
        /// </summary>
        private static void ReplaceShaders()
        {
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Resources/Commando/MatMando.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Resources/VPCommando/VPMat.mat", "Hopoo Games/Deferred/Standard"));
        }
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();


        /// <summary>
        /// Edits the loaded material in place and returns it; a path missing from the bundle makes
        /// LoadAsset return null, and the shader assignment then throws.
        /// </summary>
        private static Material LoadMaterialWithReplacedShader(string materialPath, string shaderName)
        {
            Material mat = assetBundle.LoadAsset<Material>(materialPath);
            mat.shader = Shader.Find(shaderName);
            return mat;
        }
        /// <summary>
        /// The original loader runs first, so these four tokens are set on top of the loaded
        /// strings rather than being replaced by them. Both chest-piece tokens share one display
        /// name, and both mastery tokens share another.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig(self);
            self.SetStringByToken("PRINOLOR_SKIN_THICCCOMMANDO_NAME","ThiccCommando");
            self.SetStringByToken("PRINOLOR_SKIN_THICCCOMMANDOALT_NAME", "ThiccCommando");
            self.SetStringByToken("PRINOLOR_SKIN_VICEPRESSNORMIE_NAME", "VicePress");
            self.SetStringByToken("PRINOLOR_SKIN_VICEPRESS_NAME", "VicePress");
        }
        /// <summary>
        /// Stands in for SkinDef.Awake while BodyCatalogInit runs; it never calls orig, so the real
        /// Awake body is skipped.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
        }

        /// <summary>
        /// Builds the configured skins while SkinDef.Awake is suppressed.
        /// ScriptableObject.CreateInstance runs Awake at once, before any field has been filled, so
        /// the hook keeps Awake from acting on an empty SkinDef. The hook is removed after all
        /// builders have run.
        /// </summary>
        private static void BodyCatalogInit()
        {
            var awake = typeof(SkinDef).GetMethod("Awake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            HookEndpointManager.Add(awake, new Action<Action<SkinDef>, SkinDef>(Nothing));

            // Each setting picks at most one skin, so at most two skins are added per run.
            if (DefaultSkinChestPiece.Value == 1)
                AddCommandoBodyThiccCommandoSkin();
            if (DefaultSkinChestPiece.Value == 2)
                AddCommandoBodyThiccCommandoAltSkin();
            if (MasteryThiccness.Value == 1)
                AddCommandoBodyVicePressNormieSkin();
            if (MasteryThiccness.Value == 2)
                AddCommandoBodyVicePressSkin();  
            // Removal matches by delegate equality, and a new delegate for the same static method
            // compares equal to the one added.
            HookEndpointManager.Remove(awake, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }

        private static void CommandoBodyThiccCommandoSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {

        }
        /// <summary>
        /// Creates the ThiccCommando SkinDef for the Commando model and appends it to both the
        /// model's skin list and BodyCatalog. Any exception is logged, and if it is thrown before
        /// the resize the skin list is left unchanged.
        /// </summary>
        private static void AddCommandoBodyThiccCommandoSkin()
        {
            string BodyName = "CommandoBody";
            string SkinName = "ThiccCommando";

            try
            {
                // The skin targets the model object that the body prefab's ModelLocator points at,
                // used below as rootObject.
                GameObject BodyGameObject = BodyCatalog.FindBodyPrefab(BodyName);

                ModelLocator component = BodyGameObject.GetComponent<ModelLocator>();

                GameObject ModelObject = component.modelTransform.gameObject;

                ModelSkinController ModelSkinController = ModelObject.GetComponent<ModelSkinController>();

                // Inactive renderers are included; the fixed indexes used below are positions in
                // this array, so they depend on the model's hierarchy order.
                Renderer[] Renders = ModelObject.GetComponentsInChildren<Renderer>(true);
                SkinDef CommandoThiccCommandoSkin = ScriptableObject.CreateInstance<SkinDef>();

                CommandoThiccCommandoSkin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\ThiccCommando\\Icons\\ThiccCommandoIcon.png");

                CommandoThiccCommandoSkin.name = SkinName;
                CommandoThiccCommandoSkin.nameToken = "PRINOLOR_SKIN_THICCCOMMANDO_NAME";
                CommandoThiccCommandoSkin.rootObject = ModelObject;

                // Lists the model's first existing skin as base; the skins array must already have
                // an entry, or this throws and the skin is not added.
                CommandoThiccCommandoSkin.baseSkins = new SkinDef[]
                {
                ModelSkinController.skins[0]
                };

                CommandoThiccCommandoSkin.unlockableDef = null;

                CommandoThiccCommandoSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();

                // Only one body renderer gets a new default material here; it and the mesh
                // replacement below target the same array slot.
                CommandoThiccCommandoSkin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Commando/MatMando.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Renders[6]
                }
                };

                CommandoThiccCommandoSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\ThiccCommando\\Meshes\\Mando.Default.mesh"),
                    renderer = Renders[6]
                }
                };

                CommandoThiccCommandoSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                CommandoThiccCommandoSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

                // Array.Resize allocates a new array, so the catalog entry for this body is
                // overwritten with the new reference; otherwise BodyCatalog.skins would still hold
                // the old, shorter array.
                Array.Resize(ref ModelSkinController.skins, ModelSkinController.skins.Length + 1);
                ModelSkinController.skins[ModelSkinController.skins.Length - 1] = CommandoThiccCommandoSkin;
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(BodyGameObject)] = ModelSkinController.skins;

                ThiccCommandoPlugin.CommandoBodyThiccCommandoSkinAdded(CommandoThiccCommandoSkin, BodyGameObject);
            }
            catch (Exception ex)
            {
                ThiccCommandoPlugin.InstanceLogger.LogWarning("Failed to add \"" + SkinName + "\" skin to \"" + BodyName + "\"");
                ThiccCommandoPlugin.InstanceLogger.LogError(ex);
            }

        }

        private static void CommandoBodyThiccCommandoAltSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
        }
        /// <summary>
        /// Same steps as AddCommandoBodyThiccCommandoSkin, with its own skin name, token and icon,
        /// and the Alt body mesh on the same renderer slot.
        /// </summary>
        private static void AddCommandoBodyThiccCommandoAltSkin()
        {
            string BodyName = "CommandoBody";
            string SkinName = "ThiccCommandoAlt";

            try
            {
                GameObject BodyGameObject = BodyCatalog.FindBodyPrefab(BodyName);

                ModelLocator component = BodyGameObject.GetComponent<ModelLocator>();

                GameObject ModelObject = component.modelTransform.gameObject;

                ModelSkinController ModelSkinController = ModelObject.GetComponent<ModelSkinController>();

                Renderer[] Renders = ModelObject.GetComponentsInChildren<Renderer>(true);
                SkinDef CommandoThiccCommandoAltSkin = ScriptableObject.CreateInstance<SkinDef>();

                CommandoThiccCommandoAltSkin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\ThiccCommando\\Icons\\ThiccCommandoAltIcon.png");

                CommandoThiccCommandoAltSkin.name = SkinName;
                CommandoThiccCommandoAltSkin.nameToken = "PRINOLOR_SKIN_THICCCOMMANDOALT_NAME";
                CommandoThiccCommandoAltSkin.rootObject = ModelObject;

                CommandoThiccCommandoAltSkin.baseSkins = new SkinDef[]
                {
                ModelSkinController.skins[0]
                };

                CommandoThiccCommandoAltSkin.unlockableDef = null;

                CommandoThiccCommandoAltSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();

                CommandoThiccCommandoAltSkin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Commando/MatMando.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Renders[6]
                }
                };

                CommandoThiccCommandoAltSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\ThiccCommando\\Meshes\\Mando.Alt.mesh"),
                    renderer = Renders[6]
                }
                };

                CommandoThiccCommandoAltSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                CommandoThiccCommandoAltSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

                Array.Resize(ref ModelSkinController.skins, ModelSkinController.skins.Length + 1);
                ModelSkinController.skins[ModelSkinController.skins.Length - 1] = CommandoThiccCommandoAltSkin;
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(BodyGameObject)] = ModelSkinController.skins;

                ThiccCommandoPlugin.CommandoBodyThiccCommandoAltSkinAdded(CommandoThiccCommandoAltSkin, BodyGameObject);
            }
            catch (Exception ex)
            {
                ThiccCommandoPlugin.InstanceLogger.LogWarning("Failed to add \"" + SkinName + "\" skin to \"" + BodyName + "\"");
                ThiccCommandoPlugin.InstanceLogger.LogError(ex);
            }

        }
        /// <summary>
        /// Storing the skin in SkinDef3 is what makes the SkinDef.Apply hooks add the accessories
        /// whenever this skin is applied.
        /// </summary>
        private static void CommandoBodyVicePressNormieSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
            ThiccCommandoPlugin.SkinDef3 = skinDef;
        }
        /// <summary>
        /// Like the chest-piece builders but replaces three renderers: slot 6 gets the VPNormie
        /// body mesh and slots 0 and 3 get two gun meshes. All three use the VicePress material,
        /// and the finished skin is stored in SkinDef3 through its callback.
        /// </summary>
        private static void AddCommandoBodyVicePressNormieSkin()
        {
            string BodyName = "CommandoBody";
            string SkinName = "VicePressNormie";

            try
            {
                GameObject BodyGameObject = BodyCatalog.FindBodyPrefab(BodyName);

                ModelLocator component = BodyGameObject.GetComponent<ModelLocator>();

                GameObject ModelObject = component.modelTransform.gameObject;

                ModelSkinController ModelSkinController = ModelObject.GetComponent<ModelSkinController>();

                Renderer[] Renders = ModelObject.GetComponentsInChildren<Renderer>(true);
                SkinDef CommandoVicePressNormieSkin = ScriptableObject.CreateInstance<SkinDef>();

                CommandoVicePressNormieSkin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\ThiccCommando\\Icons\\VicePressNormieIcon.png");

                CommandoVicePressNormieSkin.name = SkinName;
                CommandoVicePressNormieSkin.nameToken = "PRINOLOR_SKIN_VICEPRESSNORMIE_NAME";
                CommandoVicePressNormieSkin.rootObject = ModelObject;

                CommandoVicePressNormieSkin.baseSkins = new SkinDef[]
                {
                ModelSkinController.skins[0]
                };

                CommandoVicePressNormieSkin.unlockableDef = null;

                CommandoVicePressNormieSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();

                // Each renderer info pairs with the mesh replacement for the same renderer slot
                // below; the material path is one that ReplaceShaders edited at startup.
                CommandoVicePressNormieSkin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/VPCommando/VPMat.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Renders[6]
                },
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/VPCommando/VPMat.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Renders[0]
                },
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/VPCommando/VPMat.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Renders[3]
                }

                };

                CommandoVicePressNormieSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\ThiccCommando\\Meshes\\VPNormie.mesh"),
                    renderer = Renders[6]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\ThiccCommando\\Meshes\\Gun1.mesh"),
                    renderer = Renders[0]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\ThiccCommando\\Meshes\\Gun1.001.mesh"),
                    renderer = Renders[3]
                }
                };

                CommandoVicePressNormieSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                CommandoVicePressNormieSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

                Array.Resize(ref ModelSkinController.skins, ModelSkinController.skins.Length + 1);
                ModelSkinController.skins[ModelSkinController.skins.Length - 1] = CommandoVicePressNormieSkin;
                // Same catalog update as in the other builders: the resized array replaces the
                // catalog's reference for the body.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(BodyGameObject)] = ModelSkinController.skins;

                ThiccCommandoPlugin.CommandoBodyVicePressNormieSkinAdded(CommandoVicePressNormieSkin, BodyGameObject);
            }
            catch (Exception ex)
            {
                ThiccCommandoPlugin.InstanceLogger.LogWarning("Failed to add \"" + SkinName + "\" skin to \"" + BodyName + "\"");
                ThiccCommandoPlugin.InstanceLogger.LogError(ex);
            }

        }

        /// <summary>
        /// Stored in SkinDef4, so the Apply hooks treat this skin like VicePressNormie.
        /// </summary>
        private static void CommandoBodyVicePressSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
            ThiccCommandoPlugin.SkinDef4 = skinDef;
        }
        /// <summary>
        /// Same as AddCommandoBodyVicePressNormieSkin but with the VPThicc body mesh and its own
        /// name, token and icon; the result is stored in SkinDef4.
        /// </summary>
        private static void AddCommandoBodyVicePressSkin()
        {
            string BodyName = "CommandoBody";
            string SkinName = "VicePress";

            try
            {
                GameObject BodyGameObject = BodyCatalog.FindBodyPrefab(BodyName);

                ModelLocator component = BodyGameObject.GetComponent<ModelLocator>();

                GameObject ModelObject = component.modelTransform.gameObject;

                ModelSkinController ModelSkinController = ModelObject.GetComponent<ModelSkinController>();

                Renderer[] Renders = ModelObject.GetComponentsInChildren<Renderer>(true);
                SkinDef CommandoVicePressSkin = ScriptableObject.CreateInstance<SkinDef>();

                CommandoVicePressSkin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\ThiccCommando\\Icons\\VicePressIcon.png");

                CommandoVicePressSkin.name = SkinName;
                CommandoVicePressSkin.nameToken = "PRINOLOR_SKIN_VICEPRESS_NAME";
                CommandoVicePressSkin.rootObject = ModelObject;

                CommandoVicePressSkin.baseSkins = new SkinDef[]
                {
                ModelSkinController.skins[0]
                };

                CommandoVicePressSkin.unlockableDef = null;

                CommandoVicePressSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();

                CommandoVicePressSkin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/VPCommando/VPMat.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Renders[6]
                },
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/VPCommando/VPMat.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Renders[0]
                },
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/VPCommando/VPMat.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Renders[3]
                }

                };

                CommandoVicePressSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\ThiccCommando\\Meshes\\VPThicc.mesh"),
                    renderer = Renders[6]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\ThiccCommando\\Meshes\\Gun1.mesh"),
                    renderer = Renders[0]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\ThiccCommando\\Meshes\\Gun1.001.mesh"),
                    renderer = Renders[3]
                }
                };

                CommandoVicePressSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                CommandoVicePressSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

                Array.Resize(ref ModelSkinController.skins, ModelSkinController.skins.Length + 1);
                ModelSkinController.skins[ModelSkinController.skins.Length - 1] = CommandoVicePressSkin;
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(BodyGameObject)] = ModelSkinController.skins;

                ThiccCommandoPlugin.CommandoBodyVicePressSkinAdded(CommandoVicePressSkin, BodyGameObject);
            }
            catch (Exception ex)
            {
                // An exception thrown before the callback leaves SkinDef4 unset, so the Apply
                // hooks add no accessories for this skin.
                ThiccCommandoPlugin.InstanceLogger.LogWarning("Failed to add \"" + SkinName + "\" skin to \"" + BodyName + "\"");
                ThiccCommandoPlugin.InstanceLogger.LogError(ex);
            }
        }
    }
}
