/*
 * Checks the state a hosted session is in once the test fixture has built it, and how settings
 * pass from settings.txt in the save directory into SettingsManager, the mouse sensitivity and the
 * audio mixer. The settings test writes the file, rebuilds the scene so the file is read again,
 * then sets two keys and ticks around the save delay to read back what is written.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SessionTests : GameTest
{
    [Fact]
    public void HostedSessionComesUp()
    {
        var host = Assert.Single(SessionInfo.instance.playerInfos);
        Assert.True(host.isHost);
        Assert.Equal(0, host.clientId);
        Assert.Equal(Steamworks.SteamFriends.GetPersonaName(), host.displayName);
        Assert.Equal(new Color(1f, 0, 0), host.customizationInfo.shirtColor);
        Assert.Equal(8, ItemDefinition.definitions.Count);
        Assert.Same(player, PControllerManager.me);
        Assert.True(player.IsOwner);
        Assert.Equal(Time.time, ServerTimeManager.ToServerTime(Time.time));
    }

    [Fact]
    public void SettingsComeFromTheFileAndAreSavedFiveSecondsAfterAChange()
    {
        File.WriteAllLines(Path.Combine(saveDir, "settings.txt"), new[]
        {
            "customization_shirt_color=#FF8000", "customization_hair_type=3", "mouse_sense=0.25", "volume_music=0",
            "# a comment", "=5", "9lives=1", "no equals sign", "customization_eye_color=#GG0000",
        });
        Scene.Build();
        Engine.Tick(2);
        // volume_master is absent from the file and the passed default of 0 is not returned, so
        // 0.5 is the manager's own default.
        Assert.Equal(0.5f, SettingsManager.Get<float>("volume_master", 0));
        // #FF8000 is read per channel: FF gives 1, 80 gives 128/255 and 00 gives 0.
        Assert.Equal(new Color(1, 128 / 255f, 0), SettingsManager.Get<Color>("customization_shirt_color"));
        Assert.Equal(3, SettingsManager.Get<int>("customization_hair_type"));
        Assert.Equal(0.25f, EscapeMenuMouseSense.Sense);
        // The malformed #GG0000 leaves the eye colour black.
        Assert.Equal(new Color(0, 0, 0), SettingsManager.Get<Color>("customization_eye_color"));
        // The hair type stored as 3 reads as an int and as a float alike.
        Assert.Equal(3f, SettingsManager.Get<float>("customization_hair_type", 0));
        // The key starting with a digit is not kept, so the passed default of -1 comes back.
        Assert.Equal(-1, SettingsManager.Get("9lives", -1));
        // A volume of 0 mutes its mixer group.
        Assert.True(SettingsManager.instance.audioMixerGroups[0].audioMixer.GetFloat("Volume_Music", out var music));
        Assert.Equal(-80f, music);

        SettingsManager.Set(" 7up", "no");
        SettingsManager.Set("Debug_FastSpawn", "true");
        // 290 ticks is ten short of five seconds at 60 ticks a second, so the new key is not on
        // disk yet; 30 more ticks pass the 300 mark.
        Engine.Tick(60 * 5 - 10);
        Assert.DoesNotContain("debug_fastspawn=true", File.ReadAllLines(Path.Combine(saveDir, "settings.txt")));
        Engine.Tick(30);
        var saved = File.ReadAllLines(Path.Combine(saveDir, "settings.txt"));
        // Debug_FastSpawn is written back lowercased, and the shirt colour from the file is kept
        // in the rewrite.
        Assert.Contains("debug_fastspawn=true", saved);
        Assert.Contains("customization_shirt_color=#FF8000", saved);
        // The key set with a leading space and a digit is not written, trimmed or not.
        Assert.DoesNotContain(saved, l => l.StartsWith("7up"));
    }
}
