/*
 * Runs the in-app purchase check for one product as a state machine that advances one step per
 * Update call. StartQuery and StartPurchase only arm the machine by setting the Marketplace state
 * and the action. Update then creates an InAppPurchaseDialog, fetches product info and then ticket
 * info, and records the outcome in the player data's purchased flag. IsTrialMode reads that flag
 * and starts a query while it is still Unknown. Update must keep being called, and it disposes the
 * dialog when it returns the machine to None.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Services;
 
namespace Aqualibrium
{
	public class PurchaseManager
	{
		GameMain game;
		IAsyncResult result;
		InAppPurchaseDialog dialog;
		PurchaseState purchaseState;
		PurchaseAction purchaseAction;
		
		public PurchaseManager (GameMain game)
		{
			this.game = game;
			purchaseState = PurchaseState.None;
			result = null;
		}
		
		/// <summary>
		/// True from the moment a start call arms the machine until Update handles
		/// WaitingForMarketplace; start calls are ignored meanwhile.
		/// </summary>
		public bool InProgress {
			get { return (purchaseState != PurchaseState.None); }
		}
		
		enum PurchaseState
		{
			None,
			NotLoggedIn,
			WaitingForGuestDialog,
			WaitingForLoggedIn,
			Marketplace,
			RequestProductInfo,
			WaitingForProductInfo,
			RequestTicketInfo,
			WaitingForTicketInfo,
			WaitingForMarketplace,
		}
		
		enum PurchaseAction
		{
			None,
			Purchase,
			Query,
		}
		
		/// <summary>
		/// Unknown, No and any unlisted value count as trial; Unknown also arms a query, so reading
		/// this property can change purchase state.
		/// </summary>
		public bool IsTrialMode {
			get {
				switch (game.playerManager.Data.purchased) {
				case PurchasedState.Unknown:
					StartQuery();
					return true;
				
				case PurchasedState.No:
					return true;

				case PurchasedState.Yes:
					return false;

				default:
					return true;
				}
			}
		}

		public void StartQuery()
		{
			SignedInGamer signedInGamer = SignedInGamer.SignedInGamers[game.PlayerIndex];
			

			// Returning here stops a second call from restarting a flow that is already under way.
			if (game.Components.Count == 0 || InProgress) {
				return;
			}
			
			purchaseState = PurchaseState.Marketplace;
			purchaseAction = PurchaseAction.Query;
		}

		public void StartPurchase()
		{
			SignedInGamer signedInGamer = SignedInGamer.SignedInGamers[game.PlayerIndex];
			

			if (game.Components.Count == 0 || InProgress) {
				return;
			}
			
			// Only arms the machine; the dialog is created on the next Update that gets past the
			// early exit.
			purchaseState = PurchaseState.Marketplace;
			purchaseAction = PurchaseAction.Purchase;
		}
		
		
		public void Update()
		{
			// Exit early if there are no game components or a dialog is visible.
			if (game.Components.Count == 0  || Guide.IsVisible) {
				return;
			}
			
			// Each call moves at most one step; Request states wait until the dialog is not
			// Running before asking, and Waiting states wait again before reading the result.
			switch (purchaseState) {
			case PurchaseState.Marketplace:
				// Go to the Marketplace and obtain information on the products managed by the application.
				dialog = new InAppPurchaseDialog();
				purchaseState = PurchaseState.RequestProductInfo;
				break;
			
			case PurchaseState.RequestProductInfo:
				if (dialog.State != Sce.PlayStation.Core.Environment.CommonDialogState.Running) {
					// The request is made only when info is not yet complete; either way the next
					// state checks completion.
					if (!dialog.IsProductInfoComplete) {
						dialog.GetProductInfo(null);
					}
					purchaseState = PurchaseState.WaitingForProductInfo;
				}
				break;
			
			case PurchaseState.WaitingForProductInfo:
				if (dialog.State != Sce.PlayStation.Core.Environment.CommonDialogState.Running) {
					if (dialog.IsProductInfoComplete) {
						purchaseState = PurchaseState.RequestTicketInfo;
					} else {
						// Without product info the flow ends, and an Unknown flag is then set to
						// No.
						purchaseState = PurchaseState.WaitingForMarketplace;
					}
				}
				break;

			case PurchaseState.RequestTicketInfo:
				if (dialog.State != Sce.PlayStation.Core.Environment.CommonDialogState.Running) {
					if (!dialog.IsTicketInfoComplete) {
						dialog.GetTicketInfo();
					}
					purchaseState = PurchaseState.WaitingForTicketInfo;
				}
				break;
			
			case PurchaseState.WaitingForTicketInfo:
				if (dialog.State != Sce.PlayStation.Core.Environment.CommonDialogState.Running) {
					if (dialog.IsTicketInfoComplete) {
					
						// A query ends after this pass, but the loop below still records the
						// ticket result first.
						if (purchaseAction == PurchaseAction.Query) {
							purchaseState = PurchaseState.WaitingForMarketplace;
						}
					
						foreach (InAppPurchaseProduct product in dialog.ProductList) {
							// Check the ticket information to determine whether to include the Content. 
							if (product.Label == "P00001") {
								if (product.IsTicketValid) {
									// Ticket is Valid, unlock full.
								
									// Store this for future run...
									game.playerManager.Data.purchased = PurchasedState.Yes;
								}  else {
									// Ticket is Not-Valid, show trial/buy.
									// Save this state for future run
									game.playerManager.Data.purchased = PurchasedState.No;
								
									// For a purchase, the purchase dialog opens, then the product
									// and ticket checks run again as a query so the flag reflects
									// the outcome.
									if (purchaseAction == PurchaseAction.Purchase) {
										dialog.Purchase("P00001");
										purchaseAction = PurchaseAction.Query;
										purchaseState = PurchaseState.RequestProductInfo;
									}
								}
							}
						}
					} else {
						purchaseState = PurchaseState.WaitingForMarketplace;
					}
				}
				break;
				
			case PurchaseState.WaitingForMarketplace:
				// A flow that never reached a ticket result defaults to No, while an earlier Yes
				// or No is kept.
				if (game.playerManager.Data.purchased == PurchasedState.Unknown) {
					game.playerManager.Data.purchased = PurchasedState.No;
				}
				purchaseState = PurchaseState.None;
				// The dialog is disposed and cleared here, so the next flow creates a fresh one in
				// the Marketplace state.
				dialog.Dispose();
				dialog = null;
				break;
			}
		}
	}
}
