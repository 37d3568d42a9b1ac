/*
 * Checks buying the full game against the in-app purchase dialog. The first attempt meets an
 * unpaid ticket and leaves the game in trial. The second marks the ticket valid once the purchase
 * reaches Query, which lifts trial mode and saves purchased as Yes to Player.xml.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Sce.PlayStation.Core.Services;
using Xunit;

namespace Aqualibrium.Tests
{
    public class PurchaseTests
    {
        private static void BuyFullGame(GameMain game)
        {
            Harness.Set(game.menuScreen, "menuPosition", MenuScreen.MenuPosition.BuyFullGame);
            Harness.Tap(game, Keys.Enter);
            // Waits for both the purchase and any save it triggers to finish before the asserts
            // read state.
            Harness.RunUntil(game, () => !game.purchaseManager.InProgress && !game.storageManager.IsBusy);
        }

        [Fact]
        public void UnpaidStoreKeepsTheTrialAndAPaidTicketLiftsItAndIsSaved()
        {
            string dataHome = Harness.NewDataHome();
            using (GameMain game = Harness.StartToMenu())
            {
                BuyFullGame(game);
                Assert.True(GameMain.IsTrialMode);
                Assert.Equal(PurchasedState.No, game.playerManager.Data.purchased);

                // The player buys again, and this time the store takes payment during Purchase.
                Harness.Tap(game, Keys.Enter);
                // The ticket is made valid only once purchaseAction reaches Query. It is reset in
                // finally so the setting on the dialog type does not carry into other tests.
                Harness.RunUntil(game, () => Harness.Get<object>(game.purchaseManager, "purchaseAction").ToString() == "Query");
                InAppPurchaseDialog.SetTicketValid("P00001", true);
                try
                {
                    Harness.RunUntil(game, () => !game.purchaseManager.InProgress && !game.storageManager.IsBusy);
                    Assert.False(GameMain.IsTrialMode);
                }
                finally
                {
                    InAppPurchaseDialog.SetTicketValid("P00001", false);
                }
            }
            // The file is read after the game is disposed, by which time the save has been
            // awaited.
            string saved = File.ReadAllText(Path.Combine(Harness.SaveFolder(dataHome), "Player.xml"));
            Assert.Contains("<purchased>Yes</purchased>", saved);
        }
    }
}
