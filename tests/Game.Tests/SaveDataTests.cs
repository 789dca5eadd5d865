using System;
using System.IO;
using Core.Utils;
using Evrario.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SaveDataTests
    {
        [Fact]
        public void KeysSurviveARestartOfTheEngine()
        {
            string folder = Path.Combine(Path.GetTempPath(), "plank-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
            Engine.Reset();
            new GameObject("SaveDataManager").AddComponent<EvrarioSaveDataManager>();
            SaveDataManager.SetBool("tutorial_played", true);
            Engine.Reset();
            new GameObject("SaveDataManager").AddComponent<EvrarioSaveDataManager>();
            Assert.True(SaveDataManager.GetBool("tutorial_played", false));
        }
    }
}
