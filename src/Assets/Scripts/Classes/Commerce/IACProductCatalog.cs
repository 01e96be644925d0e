/*
 * Keeps a catalog of purchasable products keyed by product identifier. Each entry can hold a
 * physical SKU with a price and locale price string, a virtual SKU with a virtual price, or both.
 * Adding a physical item replaces the whole entry, while adding a virtual item merges into an
 * existing entry or creates one, and also records the id under its virtual SKU in a second index.
 * Products are looked up by id directly, by physical SKU through a linear scan, or by virtual SKU
 * through that index.
 */
using System;
using System.Collections.Generic;

public class IACProductCatalog {
    Dictionary<string, IACProduct> _catalog;

    /// <summary>
    /// Maps each virtual SKU to every product id registered with it, since several products can
    /// share one virtual SKU.
    /// </summary>
    Dictionary<string, List<string>> _virtualSkuToProductIDMap;

    public IACProductCatalog() {
        _catalog = new Dictionary<string, IACProduct>();
        _virtualSkuToProductIDMap = new Dictionary<string, List<string>>();
    }

    public void CleanUp(){
        _catalog.Clear();
        _virtualSkuToProductIDMap.Clear();
    }

    public IACProduct GetProduct(string productIdentifier) {
        // A null id returns early, because ContainsKey throws on a null key.
        if(productIdentifier == null)
            return null;

        if(_catalog.ContainsKey(productIdentifier))
            return _catalog[productIdentifier];

        return null;

    }

    public void AddOrUpdateAPhysicalItem(string productIdentifier, string physicalSkuIdentifier, float price, string priceLocale, string title, string description){
        PDebug.Log("Adding Physical Product: " + 
            title + "\t" + 
            "Description: " + description + "\t" + 
            "Identifier: " + productIdentifier + "\t" + 
            "SKU: " + physicalSkuIdentifier + "\t" + 
            "Price: " + price + "\t" + 
            "Price String: " + priceLocale);

        // The old entry is removed so that Add does not throw on a duplicate key. The new item
        // does not carry over the old entry's virtual SKU or price, so add the physical item
        // before the virtual one for the same id.
        if(_catalog.ContainsKey(productIdentifier))
            _catalog.Remove(productIdentifier); //overwrite
        
        IACProduct item = new IACProduct(productIdentifier, physicalSkuIdentifier, price, priceLocale);
        item.localizedTitle = title;
        item.localizedDescription = description;
        _catalog.Add(productIdentifier, item);
    }

    public void AddOrUpdateAVirtualItem(string productIdentifier, string virtualSkuIdentifier, float price, string title = null, string description = null){
        PDebug.Log("Adding Virtual Product: " + 
            title + "\t" + 
            "Description: " + description + "\t" + 
            "Identifier: " + productIdentifier + "\t" + 
            "SKU: " + virtualSkuIdentifier + "\t" + 
            "Price: " + price);

        // Reuses an existing entry so that physical data already stored for this id is kept.
        IACProduct item = GetProduct(productIdentifier);
        if(item == null){
            item = new IACProduct(productIdentifier);
            _catalog.Add(productIdentifier, item);
        }
        item.virtualSkuIdentifier = virtualSkuIdentifier;
        item.virtualPrice = price;
        TryAddVirtualItemToMap(productIdentifier, virtualSkuIdentifier);
        // Title and description are set only for non-physical items, so text from
        // AddOrUpdateAPhysicalItem is not overwritten.
        if(!item.IsPhysicalGood()){
            item.localizedTitle = title;
            item.localizedDescription = description;
        }
    }

    private void TryAddVirtualItemToMap(string productIdentifier, string virtualSkuIdentifier) {
        List<string> productIdIndex;
        if (_virtualSkuToProductIDMap.ContainsKey (virtualSkuIdentifier)) {
            productIdIndex = _virtualSkuToProductIDMap [virtualSkuIdentifier];
        } else {
            productIdIndex = new List<string> ();
            _virtualSkuToProductIDMap.Add (virtualSkuIdentifier, productIdIndex);
        }

        // The Contains check stops repeated updates of the same product from adding its id to the
        // list again.
        if (!productIdIndex.Contains (productIdentifier)) {
            productIdIndex.Add (productIdentifier);
        }
    }

    public List<string> GetProductIdsWithSameVirtualSku(string virtualSkuIdentifier) {
        // Returns the stored list itself, so a caller that edits it also changes the index.
        if (_virtualSkuToProductIDMap.ContainsKey (virtualSkuIdentifier))
            return _virtualSkuToProductIDMap [virtualSkuIdentifier];
        
        return null;
    }
    
    public IACProduct LocatePhysicalProduct(string physicalSkuIdentifier){
        if(string.IsNullOrEmpty(physicalSkuIdentifier))
            return null;

        foreach(KeyValuePair<string, IACProduct> kvp in _catalog){
            IACProduct item = kvp.Value;
            // The first item whose SKU matches, in dictionary enumeration order, is returned.
            if(item.GetSkuIdentifierUnsafe(false) == physicalSkuIdentifier){
                return item;
            }
        }
        
        return null;
    }

    public IACProduct LocateVirtualProduct(string virtualSkuIdentifier){
        if(string.IsNullOrEmpty(virtualSkuIdentifier))
            return null;
        
        List<string> productIdsForVirtualSku = GetProductIdsWithSameVirtualSku (virtualSkuIdentifier);
        int listSize = productIdsForVirtualSku != null ? productIdsForVirtualSku.Count : 0;

        if (listSize == 1) {
            return GetProduct (productIdsForVirtualSku [0]);
        } else if (listSize > 1) {
            string productId = productIdsForVirtualSku [0];
            int currentLowestCount = productId.Length;
            for (int listIndex = 1; listIndex < listSize; ++listIndex) {
                string currentValue = productIdsForVirtualSku [listIndex];
                int currentValueLength = currentValue.Length;
                if(currentValueLength < currentLowestCount) {
                    productId = currentValue;
                    currentLowestCount = currentValueLength;
                }
            }
            return GetProduct (productId);
        } else {
            return null;
        }
    }
}
