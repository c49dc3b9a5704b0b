using System.Linq;
using FishNet;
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
        Assert.Equal(0, player.OwnerId);
        Assert.Equal(Time.time, ServerTimeManager.ToServerTime(Time.time));
    }
}
