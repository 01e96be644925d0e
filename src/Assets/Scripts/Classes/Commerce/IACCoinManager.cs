/*
 * Keeps a coin balance that lives only in the shared PersistedDataManager. Each call reads the
 * persisted value fresh and writes the new total straight back, so no balance is held here.
 */
using UnityEngine;

public class IACCoinManager{
    public const long DEFAULT_COIN_VALUE = 10;

    PersistedDataManager _persistedDataManager;
    
    #region dependency
    public IACCoinManager(){
        _persistedDataManager = PersistedDataManager.instance;
    }
    #endregion
    
    #region Coins
	
    public long GetCurrentBalance(){
        return _persistedDataManager.GetCoinBalance();
    }
    
    public void Deposit(long amount){
        long newBalance = _persistedDataManager.GetCoinBalance() + amount;
        _persistedDataManager.RecordCoinData(newBalance);
    }
    
    public bool Withdraw(long amount){
        long current = _persistedDataManager.GetCoinBalance();
        // An amount above the balance returns false and writes nothing. Withdrawing exactly the
        // balance succeeds and records 0.
        if(amount > current)
            return false;

        _persistedDataManager.RecordCoinData(current - amount);
        return true;
    }
    #endregion Coins
}
