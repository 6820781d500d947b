using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
namespace AvatarFighter.Tests
{
    public class DebugTests
    {
        [Fact]
        public void Pads()
        {
            MenuTests.ToMainMenu();
            string log = "";
            var m = Host.Get(() => Game1.Menus[0] as Menus.Menu);
            for (int i = 0; i < 3; i++) {
              Host.Run(() => { for (int f = 0; f < 6; f++) { Host.Game.Frame(f < 3 ? Buttons.DPadDown : 0, 0); log += m.selectedIndex + "/" + Game1.Player.Input.buttons[1] + "/" + Game1.PrevInput.buttons[1] + " "; } });
              log += "| ";
            }
            Assert.Equal("", log);
        }
    }
}
