using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Localization;

public class MenuTests
{
    [Fact]
    public void StartShowsTheMainMenuOnceThePrefsAreLoaded()
    {
        using (Game game = new Game())
        {
            Assert.True(game.scene.menu.goMainButtons.active);
            Assert.False(game.scene.menu.goContinueButton.active);
            Assert.False(game.scene.menu.popupMessage.gameObject.active);
            Assert.Equal(Language.Get("PLAY"), game.scene.menu.NewGameSmallButtonLabel.text);
        }
    }
}
