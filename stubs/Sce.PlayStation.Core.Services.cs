// Stands in for the handheld SDK's Sce.PlayStation.Core.Services in-app purchase store. The store
// is not reached: it sells one product, "P00001", and nothing is ever paid, so its ticket stays
// invalid. Each request runs until State has been read once (that read says Running), and the
// store answers it before the next read (Finished). Only a caller of
// InAppPurchaseDialog.SetTicketValid (a test) can change the ticket.
using System;
using System.Collections;
using System.Collections.Generic;
using Sce.PlayStation.Core.Environment;

namespace Sce.PlayStation.Core.Services
{
    public class InAppPurchaseProduct
    {
        internal InAppPurchaseProduct(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }
        public bool IsTicketValid { get; internal set; }
    }

    public class InAppPurchaseProductList : IEnumerable<InAppPurchaseProduct>
    {
        internal readonly List<InAppPurchaseProduct> products = new List<InAppPurchaseProduct>();

        public IEnumerator<InAppPurchaseProduct> GetEnumerator()
        {
            return products.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class InAppPurchaseDialog : IDisposable
    {
        // The store's side: product label -> ticket valid.
        private static readonly Dictionary<string, bool> tickets = new Dictionary<string, bool>() { { "P00001", false } };

        private CommonDialogState state = CommonDialogState.None;
        private Action request;
        private bool productInfoComplete;
        private bool ticketInfoComplete;
        private InAppPurchaseProductList productList = new InAppPurchaseProductList();

        // For tests only: the store records (or withdraws) a paid ticket for the product.
        public static void SetTicketValid(string label, bool valid)
        {
            lock (tickets)
            {
                tickets[label] = valid;
            }
        }

        private static bool TicketValid(string label)
        {
            lock (tickets)
            {
                return tickets[label];
            }
        }

        public CommonDialogState State
        {
            get
            {
                CommonDialogState seen = state;
                if (request != null)
                {
                    request();
                    request = null;
                    state = CommonDialogState.Finished;
                }
                return seen;
            }
        }

        public bool IsProductInfoComplete
        {
            get { return productInfoComplete; }
        }

        public bool IsTicketInfoComplete
        {
            get { return ticketInfoComplete; }
        }

        public InAppPurchaseProductList ProductList
        {
            get { return productList; }
        }

        private void Run(Action request)
        {
            state = CommonDialogState.Running;
            this.request = request;
        }

        // null asks for every product the store sells.
        public void GetProductInfo(string[] labels)
        {
            Run(() =>
            {
                InAppPurchaseProductList list = new InAppPurchaseProductList();
                lock (tickets)
                {
                    foreach (string label in tickets.Keys)
                    {
                        if (labels == null || Array.IndexOf(labels, label) >= 0)
                        {
                            list.products.Add(new InAppPurchaseProduct(label));
                        }
                    }
                }
                productList = list;
                ticketInfoComplete = false;
                productInfoComplete = true;
            });
        }

        public void GetTicketInfo()
        {
            Run(() =>
            {
                foreach (InAppPurchaseProduct product in productList)
                {
                    product.IsTicketValid = TicketValid(product.Label);
                }
                ticketInfoComplete = true;
            });
        }

        // The purchase screen is closed unpaid; the product's ticket is whatever the store holds.
        public void Purchase(string label)
        {
            Console.WriteLine("Store: purchase of " + label + " not paid");
            Run(() =>
            {
                foreach (InAppPurchaseProduct product in productList)
                {
                    if (product.Label == label)
                    {
                        product.IsTicketValid = TicketValid(label);
                    }
                }
            });
        }

        public void Dispose()
        {
        }
    }
}
