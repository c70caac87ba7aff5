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
        private static readonly Lazy<bool> started = new Lazy<bool>(() => { Host.Start(); return true; });
        private readonly GameObject model;
        private readonly SkinDef[] skins;

        public PluginTests()
        {
            _ = started.Value;
            model = Host.CommandoModel;
            skins = model.GetComponent<ModelSkinController>().skins;
        }

        [Fact]
        public void StartGivesBothMaterialsTheGameShader()
        {
            Material[] materials = { skins[1].rendererInfos[0].defaultMaterial, skins[2].rendererInfos[0].defaultMaterial };
            Assert.Equal(new[] { "MatMando", "VPMat" }, materials.Select(material => material.name));
            Assert.All(materials, material => Assert.Equal("Hopoo Games/Deferred/Standard", material.shader.name));
        }

        [Fact]
        public void CatalogGivesCommandoTheDefaultChoiceOfSkins()
        {
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
            Assert.Equal(new[] { "skinCommandoDefault", "ThiccCommando", "VicePressNormie" }, skins.Select(skin => skin.name));
            Assert.Same(skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(Host.CommandoBody)]);
            Assert.Equal(new[] { "ThiccCommandoIcon", "VicePressNormieIcon" }, skins.Skip(1).Select(skin => skin.icon.name));
            Assert.Equal(new[] { "PRINOLOR_SKIN_THICCCOMMANDO_NAME", "PRINOLOR_SKIN_VICEPRESSNORMIE_NAME" }, skins.Skip(1).Select(skin => skin.nameToken));
            Assert.All(skins.Skip(1), skin => Assert.Same(model, skin.rootObject));
            Assert.All(skins.Skip(1), skin => Assert.Same(skins[0], skin.baseSkins.Single()));
            Assert.Equal(new[] { "Mando.Default" }, skins[1].meshReplacements.Select(replacement => replacement.mesh.name));
            Assert.Equal(new[] { "VPNormie", "Gun1", "Gun1.001" }, skins[2].meshReplacements.Select(replacement => replacement.mesh.name));
            Assert.Equal(new[] { renderers[6], renderers[0], renderers[3] }, skins[2].meshReplacements.Select(replacement => replacement.renderer));
            Assert.Equal(new[] { renderers[6], renderers[0], renderers[3] }, skins[2].rendererInfos.Select(info => info.renderer));
        }

        [Fact]
        public void MissingBodyLogsEachSkinAndGoesOn()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            BodyCatalog.SetBodyPrefabs(Array.Empty<GameObject>());
            try
            {
                typeof(ThiccCommandoPlugin).GetMethod("BodyCatalogInit", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            }
            finally
            {
                BodyCatalog.SetBodyPrefabs(new[] { Host.CommandoBody });
                Console.SetOut(console);
            }
            Assert.Contains("[Warning:ThiccCommando] Failed to add \"ThiccCommando\" skin to \"CommandoBody\"", output.ToString());
            Assert.Contains("[Warning:ThiccCommando] Failed to add \"VicePressNormie\" skin to \"CommandoBody\"", output.ToString());
            Assert.Equal(3, model.GetComponent<ModelSkinController>().skins.Length);
        }

        [Fact]
        public void LoadStringsNamesTheFourSkins()
        {
            Assert.Equal(new[] { "ThiccCommando", "ThiccCommando", "VicePress", "VicePress" },
                new[] { "THICCCOMMANDO", "THICCCOMMANDOALT", "VICEPRESSNORMIE", "VICEPRESS" }.Select(name => Host.Language.GetLocalizedStringByToken("PRINOLOR_SKIN_" + name + "_NAME")));
        }
    }
}
