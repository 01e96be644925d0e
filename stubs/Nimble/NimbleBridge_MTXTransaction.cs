// Stand-in for EA Nimble's NimbleBridge_MTXTransaction: one purchase of a SKU as NimbleBridge_MTX carries it from
// start to finalize, with its state and, once the store has answered, its error (IsNull when paid).
public class NimbleBridge_MTXTransaction
{
    public enum TransactionState
    {
        USER_INITIATED,
        WAITING_FOR_GRANT,
        WAITING_FOR_FINALIZE,
        COMPLETE
    }

    private readonly string _transactionId;
    private readonly string _itemSku;
    internal TransactionState state = TransactionState.USER_INITIATED;
    internal NimbleBridge_Error error = new NimbleBridge_Error();

    internal NimbleBridge_MTXTransaction(string transactionId, string itemSku)
    {
        _transactionId = transactionId;
        _itemSku = itemSku;
    }

    public string GetTransactionId()
    {
        return _transactionId;
    }

    public string GetItemSku()
    {
        return _itemSku;
    }

    public TransactionState GetTransactionState()
    {
        return state;
    }

    public NimbleBridge_Error GetError()
    {
        return error;
    }
}
