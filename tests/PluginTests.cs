/*
 * Checks, in one process, what the plugin does to the model Host builds: the skins it adds and
 * their catalog row, their materials, names and icons, the warnings it logs when the body is
 * missing, and the accessory bones the third skin adds to the armature and removes again. Every
 * test works on the same static model and catalog, so a test that changes either puts it back at
 * the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using RoR2;
using ThiccCommando;
using UnityEngine;
using Xunit;

namespace ThiccCommando.Tests
{
    // One plugin start for the whole run, as the example makes it; each test leaves the default skin worn.
    public class PluginTests
    {
        /// <summary>
        /// Lazy runs Host.Start at most once, even when xUnit builds instances of this class in
        /// parallel; the value itself is not used.
        /// </summary>
        private static readonly Lazy<bool> started = new Lazy<bool>(() => { Host.Start(); return true; });
        private readonly GameObject model;
        private readonly SkinDef[] skins;

        public PluginTests()
        {
            _ = started.Value;
            model = Host.CommandoModel;
            skins = model.GetComponent<ModelSkinController>().skins;
        }

        /// <summary>
        /// The body is the last SkinnedMeshRenderer, because Host adds CommandoMesh after the guns.
        /// </summary>
        private Transform[] BodyBones => model.GetComponentsInChildren<SkinnedMeshRenderer>(true).Last().bones;

        [Fact]
        public void StartGivesBothMaterialsTheGameShader()
        {
            // skins[1] and skins[2] are the added skins, and index 0 of their rendererInfos is the
            // body entry.
            Material[] materials = { skins[1].rendererInfos[0].defaultMaterial, skins[2].rendererInfos[0].defaultMaterial };
            Assert.Equal(new[] { "MatMando", "VPMat" }, materials.Select(material => material.name));
            // Start must have set each material's shader by name; the name checked is the shader
            // Shader.Find was given.
            Assert.All(materials, material => Assert.Equal("Hopoo Games/Deferred/Standard", material.shader.name));
        }

        [Fact]
        public void CatalogGivesCommandoTheDefaultChoiceOfSkins()
        {
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
            Assert.Equal(new[] { "skinCommandoDefault", "ThiccCommando", "VicePressNormie" }, skins.Select(skin => skin.name));
            // Same holds only if the skins array on the model was not replaced after
            // SetBodyPrefabs copied its reference; FindBodyIndex gives 0 for the only body
            // registered.
            Assert.Same(skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(Host.CommandoBody)]);
            Assert.Equal(new[] { "ThiccCommandoIcon", "VicePressNormieIcon" }, skins.Skip(1).Select(skin => skin.icon.name));
            Assert.Equal(new[] { "PRINOLOR_SKIN_THICCCOMMANDO_NAME", "PRINOLOR_SKIN_VICEPRESSNORMIE_NAME" }, skins.Skip(1).Select(skin => skin.nameToken));
            Assert.All(skins.Skip(1), skin => Assert.Same(model, skin.rootObject));
            // Each added skin names the default skin as its single base skin.
            Assert.All(skins.Skip(1), skin => Assert.Same(skins[0], skin.baseSkins.Single()));
            Assert.Equal(new[] { "Mando.Default" }, skins[1].meshReplacements.Select(replacement => replacement.mesh.name));
            Assert.Equal(new[] { "VPNormie", "Gun1", "Gun1.001" }, skins[2].meshReplacements.Select(replacement => replacement.mesh.name));
            // Indices 6, 0 and 3 are the body and the two guns in the depth-first order Host
            // builds.
            Assert.Equal(new[] { renderers[6], renderers[0], renderers[3] }, skins[2].meshReplacements.Select(replacement => replacement.renderer));
            Assert.Equal(new[] { renderers[6], renderers[0], renderers[3] }, skins[2].rendererInfos.Select(info => info.renderer));
        }

        [Fact]
        public void MissingBodyLogsEachSkinAndGoesOn()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // With an empty catalog the plugin cannot find CommandoBody; Console is swapped
            // because ManualLogSource writes its lines there.
            BodyCatalog.SetBodyPrefabs(Array.Empty<GameObject>());
            try
            {
                // BodyCatalogInit is a static method that is not public, and it is called
                // directly, because the catalog's availability callbacks already ran and were
                // dropped.
                typeof(ThiccCommandoPlugin).GetMethod("BodyCatalogInit", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            }
            finally
            {
                // The finally restores the catalog and the console even when the call throws, so
                // the tests that follow still see Commando registered.
                BodyCatalog.SetBodyPrefabs(new[] { Host.CommandoBody });
                Console.SetOut(console);
            }
            Assert.Contains("[Warning:ThiccCommando] Failed to add \"ThiccCommando\" skin to \"CommandoBody\"", output.ToString());
            Assert.Contains("[Warning:ThiccCommando] Failed to add \"VicePressNormie\" skin to \"CommandoBody\"", output.ToString());
            // The failed attempt adds nothing, so the three skins from start remain.
            Assert.Equal(3, model.GetComponent<ModelSkinController>().skins.Length);
        }

        [Fact]
        public void LoadStringsNamesTheFourSkins()
        {
            // Four tokens and two names: each pair of tokens shares one string.
            Assert.Equal(new[] { "ThiccCommando", "ThiccCommando", "VicePress", "VicePress" },
                new[] { "THICCCOMMANDO", "THICCCOMMANDOALT", "VICEPRESSNORMIE", "VICEPRESS" }.Select(name => Host.Language.GetLocalizedStringByToken("PRINOLOR_SKIN_" + name + "_NAME")));
        }

        [Fact]
        public void WearingVicePressHangsEachAccessoryOnItsBone()
        {
            try
            {
                skins[2].Apply(model);
                DynamicBone[] dynamicBones = model.GetComponentsInChildren<DynamicBone>(true);
                // The order is depth-first, and each accessory is the last child of its bone: the
                // tube comes after head, the collar after chest's head branch, the holster and
                // buckle after chest, and the butt and buldge after the thighs.
                Assert.Equal(new[] { "tubeBase on head", "collarBase on chest", "holsterBase on stomach", "buckleBase on stomach", "buttBase on pelvis", "buldgeBase on pelvis" },
                    dynamicBones.Select(dynamicBone => dynamicBone.name + " on " + dynamicBone.transform.parent.name));
                // Every DynamicBone is rooted at its own transform.
                Assert.All(dynamicBones, dynamicBone => Assert.Same(dynamicBone.transform, dynamicBone.m_Root));
                // Collider names are their GameObjects' names, so colliders sit on the head, the
                // pelvis and both feet; the last bone has none, which joins to "".
                Assert.Equal(new[] { "head", "head", "pelvis", "pelvis", "foot.l foot.r", "" },
                    dynamicBones.Select(dynamicBone => string.Join(" ", dynamicBone.m_Colliders.Select(collider => collider.name))));
                DynamicBone butt = dynamicBones[4];
                Assert.Equal((0f, 0.2f, 0.9f, 0.5f), (butt.m_Damping, butt.m_Elasticity, butt.m_Stiffness, butt.m_Inert));
                DynamicBoneCollider foot = butt.m_Colliders[0];
                Assert.Equal((DynamicBoneCollider.Direction.X, 0.03f, DynamicBoneCollider.Bound.Outside, 0.15f), (foot.m_Direction, foot.m_Center.x, foot.m_Bound, foot.m_Radius));
                // The foot collider is the first DynamicBoneCollider on foot.l's GameObject.
                Assert.Same(foot, foot.gameObject.GetComponent<DynamicBoneCollider>());
            }
            finally
            {
                skins[0].Apply(model);
            }
        }

        [Fact]
        public void WearingVicePressTwiceInsertsEachAccessoryBoneOnceAfterItsParentsSubtree()
        {
            try
            {
                skins[2].Apply(model);
                skins[2].Apply(model);
                // 9 armature bones plus 6 accessory bones make 15, in the depth-first order of the
                // new tree; wearing the skin twice adds no second copy of any of them.
                Assert.Equal(new[] { "ROOT", "stomach", "chest", "head", "tubeBase", "collarBase", "holsterBase", "buckleBase", "pelvis", "thigh.l", "foot.l", "thigh.r", "foot.r", "buttBase", "buldgeBase" },
                    BodyBones.Select(bone => bone.name));
                Assert.Equal(6, model.GetComponentsInChildren<DynamicBone>(true).Length);
            }
            finally
            {
                skins[0].Apply(model);
            }
        }

        [Fact]
        public void TwoModelsWearingVicePressEachTakeOnlyTheirOwnAccessoriesOff()
        {
            // The second model is built the same way but is not registered in the catalog; the
            // same SkinDef objects are applied to both models.
            GameObject other = Host.BuildCommandoBody().GetComponent<ModelLocator>().modelTransform.gameObject;
            Transform[] before = BodyBones;
            try
            {
                skins[2].Apply(model);
                skins[2].Apply(other);
                skins[0].Apply(model);
                // Assert.Equal compares element by element, so the very same Transform objects
                // must be back in the same order.
                Assert.Equal(before, BodyBones);
                Assert.Empty(model.GetComponentsInChildren<DynamicBone>(true));
                Assert.Equal(6, other.GetComponentsInChildren<DynamicBone>(true).Length);
                // The other model still wears its accessories: 9 + 6 = 15 bones.
                Assert.Equal(15, other.GetComponentsInChildren<SkinnedMeshRenderer>(true).Last().bones.Length);
                skins[0].Apply(other);
                Assert.Empty(other.GetComponentsInChildren<DynamicBone>(true));
                // Taking the accessories off restores the 9 armature bones.
                Assert.Equal(9, other.GetComponentsInChildren<SkinnedMeshRenderer>(true).Last().bones.Length);
            }
            finally
            {
                skins[0].Apply(model);
            }
        }

        [Fact]
        public void WearingAnotherSkinTakesTheAccessoriesOffAndRestoresTheBones()
        {
            Transform[] before = BodyBones;
            skins[2].Apply(model);
            DynamicBone[] dynamicBones = model.GetComponentsInChildren<DynamicBone>(true);
            DynamicBoneCollider[] colliders = dynamicBones.SelectMany(dynamicBone => dynamicBone.m_Colliders).ToArray();
            skins[1].Apply(model);
            Assert.Equal(before, BodyBones);
            Assert.Empty(model.GetComponentsInChildren<DynamicBone>(true));
            Assert.Empty(model.GetComponentsInChildren<DynamicBoneCollider>(true));
            // The implicit bool turns false once an object is destroyed, so this needs both the
            // component and its GameObject to have been destroyed.
            Assert.All(dynamicBones, dynamicBone => Assert.False(dynamicBone || dynamicBone.gameObject));
            Assert.All(colliders, collider => Assert.False(collider));
            // Wearing the skin again after removal adds a fresh set of six accessories.
            skins[2].Apply(model);
            Assert.Equal(6, model.GetComponentsInChildren<DynamicBone>(true).Length);
            skins[0].Apply(model);
            Assert.Equal(before, BodyBones);
        }
    }
}
