using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void NewPlayerBootsToTheStageListAndTheSavedDataLoadsBack()
    {
        var t = new TestGame().Boot();
        var user = GameUIManager.UserData;
        Assert.Equal(7, user.tracks.Count);
        Assert.Equal(1, StageListView.instance.uiListView.currentIndex);
        Assert.Equal("The Dubsteps", GameUIManager.curTrack.name);

        user.totalPerfect = 42;
        GameUIManager.SaveUserData(false);
        var loaded = StorageHelper.LoadData<UserData>("UserData") as UserData;
        Assert.Equal(42, loaded.totalPerfect);
        Assert.Equal(user.tracks.Select(x => x.id), loaded.tracks.Select(x => x.id));
    }
}
