// Stand-in for EA Nimble's MTX component (the store) and its MTXTransactionCallback: it answers unpaid. The catalog
// comes from stubs/Nimble/catalog.json; a catalog refresh posts "nimble.notification.mtx.refreshcatalogfinished" on a
// later frame; every purchase ends on a later frame cancelled by the player (code 20003), unless a test has set
// TestNextPurchase to Deferred (20018), Failed (20000) or Succeeded (receipt, then a paid transaction). Grant and
// finalize answer on a later frame too. A paid transaction not yet finalized is kept in NimbleMTX.txt under
// Application.persistentDataPath: the next program start recovers it (the transactions-recovered notification on a
// later frame, GetRecoveredTransactions, ResumeTransaction carrying it on from its purchase callback).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public delegate void MTXTransactionCallback(NimbleBridge_MTXTransaction transaction);

public class NimbleBridge_MTX
{
    public enum PurchaseOutcome
    {
        Cancelled,
        Deferred,
        Failed,
        Succeeded
    }

    // Set only by tests: how the next purchase ends; each purchase takes it and puts it back to Cancelled.
    public static PurchaseOutcome TestNextPurchase = PurchaseOutcome.Cancelled;

    private const int ErrorFailed = 20000;
    private const int ErrorUserCancelled = 20003;
    private const int ErrorDeferred = 20018;

    private static NimbleBridge_MTX _component;

    private NimbleBridge_MTXCatalogItem[] _catalog;
    private readonly Dictionary<string, NimbleBridge_MTXTransaction> _transactions = new Dictionary<string, NimbleBridge_MTXTransaction>();
    private int _lastTransactionId;
    private readonly List<NimbleBridge_MTXTransaction> _recovered = new List<NimbleBridge_MTXTransaction>();
    private readonly Dictionary<string, MTXTransactionCallback> _resumedFinalize = new Dictionary<string, MTXTransactionCallback>();

    private static string KeptPath
    {
        get { return Path.Combine(Application.persistentDataPath, "NimbleMTX.txt"); }
    }

    private NimbleBridge_MTX()
    {
    }

    public static NimbleBridge_MTX GetComponent()
    {
        if (_component == null)
        {
            _component = new NimbleBridge_MTX();
            _component.RecoverKept();
        }
        return _component;
    }

    // The catalog as last fetched (the SDK keeps it from an earlier run, so it is there before the first refresh).
    public NimbleBridge_MTXCatalogItem[] GetAvailableCatalogItems()
    {
        if (_catalog == null)
        {
            string error;
            _catalog = ReadCatalog(out error) ?? new NimbleBridge_MTXCatalogItem[0];
        }
        return _catalog;
    }

    public void RefreshAvailableCatalogItems()
    {
        EngineLoop.NextFrame(() =>
        {
            string error = null;
            NimbleBridge_MTXCatalogItem[] catalog = null;
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                error = "No network connection";
            }
            else
            {
                catalog = ReadCatalog(out error);
            }
            Dictionary<string, object> userData = new Dictionary<string, object>();
            if (catalog != null)
            {
                _catalog = catalog;
            }
            else
            {
                userData["error"] = error;
            }
            NimbleBridge_NotificationCenter.Post("nimble.notification.mtx.refreshcatalogfinished", userData);
        });
    }

    public NimbleBridge_MTXTransaction[] GetRecoveredTransactions()
    {
        return _recovered.ToArray();
    }

    // The paid transactions that an earlier run left unfinished, waiting for their grant.
    private void RecoverKept()
    {
        if (!File.Exists(KeptPath))
        {
            return;
        }
        foreach (string line in File.ReadAllLines(KeptPath))
        {
            string[] parts = line.Split(' ');
            NimbleBridge_MTXTransaction transaction = new NimbleBridge_MTXTransaction(parts[0], parts[1]);
            transaction.state = NimbleBridge_MTXTransaction.TransactionState.WAITING_FOR_GRANT;
            _recovered.Add(transaction);
            _lastTransactionId = Math.Max(_lastTransactionId, int.Parse(parts[0]));
        }
        if (_recovered.Count > 0)
        {
            EngineLoop.NextFrame(() => NimbleBridge_NotificationCenter.Post("nimble.notification.mtx.transactionsrecovered", new Dictionary<string, object>()));
        }
    }

    private static void Unkeep(string transactionId)
    {
        if (File.Exists(KeptPath))
        {
            File.WriteAllLines(KeptPath, Array.FindAll(File.ReadAllLines(KeptPath), line => !line.StartsWith(transactionId + " ")));
        }
    }

    public NimbleBridge_Error PurchaseItem(string sku, MTXTransactionCallback receiptCallback, MTXTransactionCallback purchaseCallback)
    {
        if (Array.Find(GetAvailableCatalogItems(), item => item.GetSku() == sku) == null)
        {
            return new NimbleBridge_Error(ErrorFailed, "SKU " + sku + " is not in the catalog");
        }

        PurchaseOutcome outcome = TestNextPurchase;
        TestNextPurchase = PurchaseOutcome.Cancelled;
        NimbleBridge_MTXTransaction transaction = new NimbleBridge_MTXTransaction((++_lastTransactionId).ToString(), sku);
        _transactions[transaction.GetTransactionId()] = transaction;

        EngineLoop.NextFrame(() =>
        {
            if (outcome == PurchaseOutcome.Succeeded)
            {
                transaction.state = NimbleBridge_MTXTransaction.TransactionState.WAITING_FOR_GRANT;
                File.AppendAllLines(KeptPath, new[] { transaction.GetTransactionId() + " " + transaction.GetItemSku() });
                receiptCallback(transaction);
            }
            else
            {
                transaction.state = NimbleBridge_MTXTransaction.TransactionState.WAITING_FOR_FINALIZE;
                transaction.error = outcome == PurchaseOutcome.Deferred ? new NimbleBridge_Error(ErrorDeferred, "Purchase deferred, waiting for approval")
                    : outcome == PurchaseOutcome.Failed ? new NimbleBridge_Error(ErrorFailed, "Payment is not available")
                    : new NimbleBridge_Error(ErrorUserCancelled, "Purchase cancelled by the user");
            }
            purchaseCallback(transaction);
        });
        return new NimbleBridge_Error();
    }

    public NimbleBridge_Error ResumeTransaction(string transactionId, MTXTransactionCallback receiptCallback, MTXTransactionCallback purchaseCallback,
        MTXTransactionCallback itemGrantedCallback, MTXTransactionCallback finalizeCallback)
    {
        NimbleBridge_MTXTransaction transaction = _recovered.Find(t => t.GetTransactionId() == transactionId);
        if (transaction == null)
        {
            return new NimbleBridge_Error(ErrorFailed, "No recovered transaction " + transactionId);
        }
        _recovered.Remove(transaction);
        _transactions[transactionId] = transaction;
        _resumedFinalize[transactionId] = finalizeCallback;
        EngineLoop.NextFrame(() => purchaseCallback(transaction));
        return new NimbleBridge_Error();
    }

    public NimbleBridge_Error ItemGranted(string transactionId, NimbleBridge_MTXCatalogItem.Type itemType, MTXTransactionCallback itemGrantedCallback)
    {
        NimbleBridge_MTXTransaction transaction;
        if (!_transactions.TryGetValue(transactionId, out transaction) || transaction.state != NimbleBridge_MTXTransaction.TransactionState.WAITING_FOR_GRANT)
        {
            return new NimbleBridge_Error(ErrorFailed, "No transaction " + transactionId + " waiting for grant");
        }
        EngineLoop.NextFrame(() =>
        {
            transaction.state = NimbleBridge_MTXTransaction.TransactionState.WAITING_FOR_FINALIZE;
            itemGrantedCallback(transaction);
        });
        return new NimbleBridge_Error();
    }

    public NimbleBridge_Error FinalizeTransaction(string transactionId, MTXTransactionCallback finalizeCallback)
    {
        NimbleBridge_MTXTransaction transaction;
        if (!_transactions.TryGetValue(transactionId, out transaction) || transaction.state != NimbleBridge_MTXTransaction.TransactionState.WAITING_FOR_FINALIZE)
        {
            return new NimbleBridge_Error(ErrorFailed, "No transaction " + transactionId + " waiting for finalize");
        }
        _transactions.Remove(transactionId);
        Unkeep(transactionId);
        MTXTransactionCallback resumed;
        if (_resumedFinalize.TryGetValue(transactionId, out resumed))
        {
            // A resumed transaction ends through the callback given when it was resumed.
            _resumedFinalize.Remove(transactionId);
            finalizeCallback = resumed;
        }
        EngineLoop.NextFrame(() =>
        {
            transaction.state = NimbleBridge_MTXTransaction.TransactionState.COMPLETE;
            finalizeCallback(transaction);
        });
        return new NimbleBridge_Error();
    }

    private static NimbleBridge_MTXCatalogItem[] ReadCatalog(out string error)
    {
        string folder = EngineLoop.FindRepoFolder("stubs/Nimble");
        string path = folder == null ? null : Path.Combine(folder, "catalog.json");
        if (path == null || !File.Exists(path))
        {
            error = "Catalog not found (stubs/Nimble/catalog.json)";
            return null;
        }

        List<NimbleBridge_MTXCatalogItem> items = new List<NimbleBridge_MTXCatalogItem>();
        using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }))
        {
            foreach (JsonElement item in document.RootElement.EnumerateArray())
            {
                items.Add(new NimbleBridge_MTXCatalogItem(item.GetProperty("sku").GetString(), item.GetProperty("title").GetString(),
                    item.GetProperty("description").GetString(), item.GetProperty("price").GetSingle(),
                    item.GetProperty("priceWithCurrencyAndFormat").GetString()));
            }
        }
        error = null;
        return items.ToArray();
    }
}
