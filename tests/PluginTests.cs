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
    }
}
