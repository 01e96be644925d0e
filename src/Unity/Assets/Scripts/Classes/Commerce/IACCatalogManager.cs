/*
 * A Unity component that builds the store catalog through a per-frame state machine and then gates
 * purchases. Update moves from Started to Initialized, waits for game data tunables, and loads the
 * SKU table. It then fetches physical products from the store bridge once
 * StoreCatalogIsReady(true) has been called, or skips them when offline. Virtual items, AB-test
 * prices and sale data are added next, before the machine reaches ReadyForSale. Suspend,
 * PurchaseInProgress and Restart change state on request and use the recorded previous state to
 * return, while AB-test variables reprice virtual products that share a SKU.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IACCatalogManager : MonoBehaviour, ABTestable
{
    private IACProductCatalog _productCatalog;
    /// <summary>
    /// Two mirror maps built together from the SKU table. Duplicates are rejected in either
    /// direction, so each SKU pairs with exactly one product identifier.
    /// </summary>
    private Dictionary<string, string> _skuToProductId;
    private Dictionary<string, string> _productIdToSku;
    public enum State
    {
        Unknown = 0,
        Started,
        Initialized,
        NeedToRestart,
        RefreshSkuTable,
        RefreshPhysicalProducts,
        RefreshVirtualProducts,
        RefreshSaleItems,
        ReadyForSale,
        PurchaseInProgress,
        UnrecoverableError,
        Idle
    }
    /// <summary>
    /// _preState is updated by every assignment through the state setter. Suspend and
    /// PurchaseInProgress rely on it to go back.
    /// </summary>
    private State _state;
    private State _preState;
    private bool skuTableReady;
    /// <summary>
    /// Set from outside by StoreCatalogIsReady. The RefreshSkuTable step waits on it before asking
    /// the store for physical products.
    /// </summary>
    private bool nimbleCatalogReady;
    private bool _showCoinPriceOnButtons = true;
    /// <summary>
    /// Assigning through this setter records the outgoing state in _preState, which direct writes
    /// to _state do not.
    /// </summary>
    private State state {
        set {
            _preState = _state;
            _state = value;
            PDebug.Log ("State changes to: " + value + " and prev state is " + _preState);
        }
    }
    public IACProductCatalog productCatalog {
        get{ return _productCatalog; }
    }

    public bool showCoinPriceOnButtons { get{ return _showCoinPriceOnButtons; } }

    /// <summary>
    /// Both fields are reset directly, so the first setter call records Unknown as the previous
    /// state.
    /// </summary>
    void Start(){
        _state = State.Unknown;
        _preState = State.Unknown;
        state = State.Started;

        SharedManagers.abTestManager.RegisterTestable(this);
        // ApplyABTestVariables appends to this list, so the list must exist before any variables
        // are delivered.
        _abTestVirtualProductIDs = new List<string>();
    }

    /// <summary>
    /// States without a case here (Unknown, ReadyForSale, PurchaseInProgress, Idle,
    /// UnrecoverableError) leave Update doing nothing until something outside changes the state.
    /// </summary>
    void Update () {
        switch(_state){
        case State.Started:
            Initialize();
            break;
        case State.Initialized:
            // Stays in Initialized, polling each frame, until the tunables report enabled.
            if(GameDataTunables.IsGameDataTunablesEnabled()){
                state = State.RefreshSkuTable;
            }
            break;
        case State.NeedToRestart:
            Reinitialize();
            break;
        case State.RefreshSkuTable:
            // PopulateSKUTables runs each frame until it succeeds; a null table moves the machine
            // to UnrecoverableError instead.
            if(!skuTableReady){
                PopulateSKUTables();
            }
            else if(!NetworkHelper.CheckForActiveNetworkConnection(gameObject, false)){
                // Without a network connection, physical products are skipped and only virtual and
                // sale data are loaded.
                state = State.RefreshVirtualProducts;
            }
            else if(nimbleCatalogReady){
                // With a network connection, nothing happens until StoreCatalogIsReady(true) has
                // been called.
                state = State.RefreshPhysicalProducts;
            }
            break;
        case State.RefreshPhysicalProducts:
            PopulatePhysicalProducts();
            break;
        case State.RefreshVirtualProducts:
            // The virtual and sale steps each run once and advance within the same frame, so sale
            // data is applied after virtual prices exist.
            PopulateVirtualItems();
            state = State.RefreshSaleItems;
            break;
        case State.RefreshSaleItems:
            PopulateSaleItems();
            state = State.ReadyForSale;
            break;
        }
    }

    public IACProduct GetProduct(string productIdentifier){
        return _productCatalog.GetProduct(productIdentifier);
    }

    #region State & Status

    /// <summary>
    /// Refused while a purchase is running. Suspend(true) parks the manager in Idle, and
    /// Suspend(false) returns to the state before the last transition. Example: from ReadyForSale,
    /// true moves to Idle and a following false restores ReadyForSale.
    /// </summary>
    public bool Suspend(bool s){
        if(_state == State.PurchaseInProgress)
            return false;
        
        if(s){
            state = State.Idle;
        }
        else {
            State t = _preState;
            state = t;
        }
        return true;
    }

    public bool ReadyForSale(){
        return _state == State.ReadyForSale;
    }

    public bool IsPurchaseInProgress(){
        return _state == State.PurchaseInProgress;
    }
    
    /// <summary>
    /// Example: from ReadyForSale, true moves to PurchaseInProgress and records ReadyForSale as the
    /// previous state; false then restores ReadyForSale. Passing false when no purchase is in
    /// progress returns false and changes nothing.
    /// </summary>
    public bool PurchaseInProgress(bool p){
        //only accept set purchase state while ready for sale
        //or being in purchase progress

        if(!ReadyForSale() && _state != State.PurchaseInProgress)
            return false;
        
        if(p){
            state = State.PurchaseInProgress;
        }
        else {
            if(_state == State.PurchaseInProgress){
                State t = _preState;
                PDebug.Log(string.Empty + t);
                state = t;
            }
            else 
                return false;
        }
        return true;
    }

    /// <summary>
    /// Suspends first, so a restart is refused during a purchase. NeedToRestart makes the next
    /// Update clear the catalog and both maps and rebuild from Initialized.
    /// </summary>
    public bool Restart(){
        if(!Suspend(true))
            return false;
        
        state = State.NeedToRestart;
        return true;
    }

    public void StoreCatalogIsReady(bool r){
        nimbleCatalogReady = r;
    }

    #endregion
	
    #region Initializing

    /// <summary>
    /// Creates fresh containers and is called from the Started state, whereas Reinitialize reuses
    /// the existing containers and clears them.
    /// </summary>
    private void Initialize(){
        _productCatalog = new IACProductCatalog();
        _skuToProductId = new Dictionary<string, string>();
        _productIdToSku = new Dictionary<string, string>();
        skuTableReady = false;
        state = State.Initialized;
    }

    private void Reinitialize(){

        _productCatalog.CleanUp();
        _skuToProductId.Clear();
        _productIdToSku.Clear();
        skuTableReady = false;
        state = State.Initialized;
    }

    #endregion

    #region Populate Catalog

    /// <summary>
    /// Keys of the tunables table are product identifiers and values are SKUs. On a duplicate
    /// identifier or SKU the first pair wins, and later pairs are logged and skipped. Example:
    /// {A:1, B:1} keeps A paired with 1 and drops B.
    /// </summary>
    private void PopulateSKUTables(){
        Dictionary<string, string> skuIdTable = GameDataTunables.GetSkuTable();
        if(skuIdTable != null){
            foreach(string identifier in skuIdTable.Keys){
                string sku = skuIdTable[identifier];
                if(_productIdToSku.ContainsKey(identifier)){
                    PDebug.LogError("Duplicate product identifier: " + identifier + ". Consider to use virtual items only. Skipping!");
                    continue;
                }
                if(_skuToProductId.ContainsKey(sku)){
                    PDebug.LogError("Duplicate product sku: " + sku + ". Consider to use virtual items only. Skipping!");
                    continue;
                }
                _productIdToSku.Add(identifier, sku);
                _skuToProductId.Add(sku, identifier);
            }
            // The table is marked ready even if every entry was skipped, so an empty table still
            // lets the machine advance.
            skuTableReady = true;
        }
        else {
            state = State.UnrecoverableError;
        }
    }

    private void PopulatePhysicalProducts(){

        IPlatform platform = Platform.GetPlatform();
        // On Android, a device without a Google account skips straight to virtual products.
        AndroidPlatform androidPlatform = platform as AndroidPlatform;
        if(androidPlatform != null){
            if(!androidPlatform.DeviceHasGoogleAccount()){
                state = State.RefreshVirtualProducts;
                return;
            }
        }
        NimbleBridge_MTXCatalogItem[] catalogItems = NimbleBridge_MTX.GetComponent().GetAvailableCatalogItems();
        // A missing or empty store list also skips to virtual products and leaves
        // canShowPurchaseDialog untouched.
        if(catalogItems == null || catalogItems.Length == 0){
            state = State.RefreshVirtualProducts;
            return;
        }
        for(int it = 0; it < catalogItems.Length; ++it){
            NimbleBridge_MTXCatalogItem item = catalogItems[it];
            string vSku = item.GetSku();
            // Store items are matched by SKU. Only SKUs listed in the tunables table become
            // products, under the identifier that table gives them.
            if(!_skuToProductId.ContainsKey(vSku)){
                PDebug.LogWarning("Identifer: " + vSku + " doesn't exist in SKU table; skip.");
                continue;
            }
            string pIdentifier = _skuToProductId[vSku];
            float price = item.GetPriceDecimal();
            string priceLocale = item.GetPriceWithCurrencyAndFormat();
            string title = item.GetTitle();
            string description = item.GetDescription();
            _productCatalog.AddOrUpdateAPhysicalItem(pIdentifier, vSku, price, priceLocale, title, description);
        }
        SharedManagers.uiHelper.canShowPurchaseDialog = true;
        state = State.RefreshVirtualProducts;
    }

    /// <summary>
    /// Runs after the physical step, so virtual data merges onto the physical products instead of
    /// being overwritten by them.
    /// </summary>
    private void PopulateVirtualItems(){
        List<object> vSkuItems = GameDataTunables.GetVSkuItems();
        if(vSkuItems != null){
            for(int i = 0; i < vSkuItems.Count; ++i){

                Dictionary<string, object> item = vSkuItems[i] as Dictionary<string, object>;
                
                Dictionary<string, object> titles = null;
                Dictionary<string, object> descriptions = null;
                string title = null;
                string description = null;
                
                // Title and description are picked for the current locale only; with no entry for
                // that locale they stay null.
                string locale = SharedManagers.localizationManager.currentLocale;
                
                if(item.ContainsKey("title")){
                    titles = item["title"] as Dictionary<string, object>;
                    object localizedTitle;
                    if(titles.TryGetValue(locale, out localizedTitle))
                        title = localizedTitle.ToString();
                }
                if(item.ContainsKey("description")){
                    descriptions = item["description"] as Dictionary<string, object>;
                    object localizedDescription;
                    if(descriptions.TryGetValue(locale, out localizedDescription))
                        description = localizedDescription.ToString();
                }

                string productId = item["id"].ToString();
                string vSku = item["sku"].ToString();
                float price = -1;
                // float.TryParse writes 0 on failure, so an unparseable price ends up as 0 rather
                // than the -1 set above.
                float.TryParse(item["price"].ToString(), out price);
                _productCatalog.AddOrUpdateAVirtualItem(productId, vSku, price, title, description);
            }
            // Applies any AB-test prices that arrived before the catalog existed, since
            // ApplyABTestVariables holds them back until the catalog contains the first listed
            // product.
            ApplyABTestPricing();
        }
    }

    /// <summary>
    /// Each sale entry names an existing product by id and may give a physical sale SKU, a virtual
    /// sale SKU, and a UTC start and end time. The sale prices are copied from the products those
    /// SKUs belong to.
    /// </summary>
    private void PopulateSaleItems(){
        List<object> saleItems = GameDataTunables.GetSaleItems();
        if(saleItems != null){
            for(int i = 0; i < saleItems.Count; ++i){
                Dictionary<string, object> item = saleItems[i] as Dictionary<string, object>;
                string productId = item["id"].ToString();
                PDebug.Log("Applying Sale Item: " + productId);
                IACProduct productToSale = _productCatalog.GetProduct(productId);
                if(productToSale == null){
                    PDebug.LogError("Trying to apply sale information on non-existing item: " + productId);
                    continue;
                }

                #region apply sale physical sku
                if(item.ContainsKey("sale_sku")){
                    string sku = item["sale_sku"].ToString();

                    if(!string.IsNullOrEmpty(sku)){
                        // The value must split into exactly two parts on ':', and only the second
                        // part is used as the physical SKU. For example, "x:123" looks up SKU
                        // "123".
                        string[] skuPair = sku.Split(new char[]{':'});
                        if(skuPair!=null && skuPair.Length == 2){
                            string physicalSku = skuPair[1];
                            string physicalProductId = null;
                            if(_skuToProductId.ContainsKey(physicalSku))
                                physicalProductId = _skuToProductId[physicalSku];
                            // GetProduct returns null for a null identifier, so a SKU missing from
                            // the table falls into the warning branch.
                            IACProduct physicalProductTobeOnsale = _productCatalog.GetProduct(physicalProductId);
                            if(physicalProductTobeOnsale!=null){
                                
                                PDebug.Log("Sale sku: " + physicalSku + " sale price: " + physicalProductTobeOnsale.GetPrice());
                                productToSale.physicalSkuIdentifierOnSale = physicalSku;
                                // The sale price is the regular physical price of the product that
                                // owns the sale SKU.
                                productToSale.priceOnSale = physicalProductTobeOnsale.GetPrice();
                            }
                            else{
                                PDebug.LogWarning("Sale item " + physicalProductId + " sku " + sku + "doesn't exist");
                            }
                        }
                    }
                }
                #endregion

                #region apply sale virtual sku
                if(item.ContainsKey("sale_vsku")){
                    string vsku = item["sale_vsku"].ToString();

                    if(!string.IsNullOrEmpty(vsku)){
                        // When several products share the virtual SKU, LocateVirtualProduct picks
                        // the one with the shortest identifier. That product's regular virtual
                        // price becomes the sale price.
                        IACProduct product = _productCatalog.LocateVirtualProduct(vsku);
                        if(product != null){
                            productToSale.virtualSkuIdentifierOnSale = vsku;
                            productToSale.virtualPriceOnSale = product.GetPrice(true);
                        }
                        else{
                            PDebug.LogError("Sale virtual sku " + vsku + " doesn't exist");
                        }
                    }
                }
                #endregion
                if(item.ContainsKey("start_time")){
                    string startTime = item["start_time"].ToString();
                    if(!string.IsNullOrEmpty(startTime)){
                        // The parsed time is labelled as UTC without conversion and stored as
                        // seconds since 1970, matching the clock IACProduct uses.
                        DateTime time = DateTime.SpecifyKind(DateTime.Parse(startTime), DateTimeKind.Utc);

                        productToSale.saleStartTimestamp = (long)(time - new DateTime(1970, 1, 1)).TotalSeconds;
                    }
                    else {
                        // An empty start time leaves the previous start timestamp in place, which
                        // is -1 for a product never put on sale, so that sale does not begin.
                        PDebug.LogError("Sale item " + productId + " has invalid start time");
                    }
                }
                else {
                    // No start_time means the sale counts as having started at the epoch.
                    productToSale.saleStartTimestamp = 0;
                }
                
                if(item.ContainsKey("end_time")){
                    string endTime = item["end_time"].ToString();
                    if(!string.IsNullOrEmpty(endTime)){
                        DateTime time = DateTime.SpecifyKind(DateTime.Parse(endTime), DateTimeKind.Utc);

                        productToSale.saleEndTimestamp = (long)(time - new DateTime(1970, 1, 1)).TotalSeconds;
                    }
                    else {
                        PDebug.LogError("Sale item " + productId + " has invalid end time");
                    }
                }
                else {
                    // No end_time leaves the sale open-ended.
                    productToSale.saleEndTimestamp = -1;
                }

                PDebug.Log("Start Time: " + productToSale.saleStartTimestamp + " endTime: " + productToSale.saleEndTimestamp);
            }
        }
    }
    #endregion

    #region identifier converter
    /*Convert*/
    public string GetProductIdentifier(string sku){
        // Both converters return null for an unknown key and only reflect pairs accepted by
        // PopulateSKUTables.
        if(_skuToProductId.ContainsKey(sku))
            return _skuToProductId[sku];
        return null;
    }

    public string GetSkuIdentifier(string productIdentifier){
        if(_productIdToSku.ContainsKey(productIdentifier))
            return _productIdToSku[productIdentifier];
        return null;
    }


    #endregion

    /// <summary>
    /// Names of AB-test variables. The value of each tier or price variable is a product identifier
    /// to reprice, not a number.
    /// </summary>
    private const string ABTestVariableCurrencyPriceVisible = "currency_price_visible";
    private const string ABTestVariableTimbBombTier = "timebomb_tier";
    private const string ABTestVariableMoreBallsTier = "moreballs_tier";
    private const string ABTestVariableRingOfFireTier = "ringoffire_tier";
    private const string ABTestVariableSuperGuideTier = "superguide_tier";

    private const string ABTestVariableGreenPegPrice = "greenpeg_currency_price";
    private const string ABTestVariablePurplePegPrice = "purplepeg_currency_price";
    private const string ABTestVariableMoreLivesPrice = "morelives_currency_price";
    private const string ABTestVariableEggNetPrice = "eggnet_currency_price";
    private const string ABTestVariableMoreBallsPrice = "moreballs_currency_price";
    private const string ABTestVariableCrewGateAPrice = "crewgatea_currency_price";
    private const string ABTestVariableBossRebattlePrice = "bossrebattle_currency_price";
    private const string ABTestVariableRainbowBallPrice = "rainbowball_currency_price";
    private List<string> _abTestVirtualProductIDs;

    public string GetABTestResourceID() {
        return "abtest_hard_currency";
    }
    /// <summary>
    /// Only currency_price_visible sets a flag; each other recognised variable appends its value, a
    /// product identifier, to the list. Pricing is applied now only if the first listed id is
    /// already in the catalog; otherwise PopulateVirtualItems applies it later.
    /// </summary>
    public void ApplyABTestVariables(Dictionary<string, string> variables) {
        string value = string.Empty;

        if(variables.TryGetValue(ABTestVariableCurrencyPriceVisible, out value)) {
            ABTestManager.TryConvertValueAbsolute(value, ref _showCoinPriceOnButtons);
        }

        // Tiers
        if(variables.TryGetValue(ABTestVariableTimbBombTier, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        if(variables.TryGetValue(ABTestVariableMoreBallsTier, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        if(variables.TryGetValue(ABTestVariableRingOfFireTier, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        if(variables.TryGetValue(ABTestVariableSuperGuideTier, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        // Individual purchase prices
        if(variables.TryGetValue(ABTestVariableGreenPegPrice, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        if(variables.TryGetValue(ABTestVariablePurplePegPrice, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        if(variables.TryGetValue(ABTestVariableMoreLivesPrice, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        if(variables.TryGetValue(ABTestVariableEggNetPrice, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        if(variables.TryGetValue(ABTestVariableMoreBallsPrice, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        if(variables.TryGetValue(ABTestVariableCrewGateAPrice, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        if(variables.TryGetValue(ABTestVariableBossRebattlePrice, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        if(variables.TryGetValue(ABTestVariableRainbowBallPrice, out value)) {
            _abTestVirtualProductIDs.Add(value);
        }

        // Run checks
        // If the number of product IDs added to the list is greater than 0
        // then perform the following checks.
        if(_abTestVirtualProductIDs.Count > 0) {
            // Ensure that the catalog has at least been initialized before
            // applying potential AB pricing.
            if(_productCatalog.GetProduct(_abTestVirtualProductIDs[0]) != null) {
                ApplyABTestPricing();
            }
        }
    }

    /// <summary>
    /// For each listed product, its virtual price is copied to every other product that shares its
    /// virtual SKU, and the listed product itself is left unchanged. Example: T1 costs 25 and T2
    /// costs 50 on the same SKU; listing T2 sets T1 to 50. When two listed products share a SKU,
    /// the later one in the list wins.
    /// </summary>
    private void ApplyABTestPricing() {
        int productCount = _abTestVirtualProductIDs.Count;
        bool priceVirtual = true;

        for(int currentProductIndex = 0; currentProductIndex < productCount; currentProductIndex++) {
            // Extract the product from the list of ids
            string currentProductID = _abTestVirtualProductIDs[currentProductIndex];

            // Have the IAC catalog find the product based on the id
            IACProduct product = _productCatalog.GetProduct(currentProductID);

            // Whether or not the product was found in the catalog.
            if(product != null) {

                // Acquire the virtual price based on the found product
                float productPrice = product.GetPrice(priceVirtual);

                // Acquire the virtual sku identifier for the product
                string productSku = product.GetSkuIdentifier(priceVirtual);

                // Obtain all ids which have the identified sku. For example:
                //      tiers might have the same VSKU
                //      Tier 1 -> 25
                //      Tier 2 -> 50
                //      Etc.
                // The above list shows different tiers that need a a price
                // update. This is because they share the same sku in this
                // example data.
                List<string> productsWithSameSku = _productCatalog.GetProductIdsWithSameVirtualSku(productSku);
                int productCountWithSharedSKU = productsWithSameSku.Count;

                for(int currentIDIndex = 0; currentIDIndex < productCountWithSharedSKU; currentIDIndex++) {

                    // Extract the id from the list of ids.
                    string currentID = productsWithSameSku[currentIDIndex];

                    // Ensure that single virtual price products are ignored.
                    // Single virtual priced product have a single sku to a
                    // 1 -> 1 id ratio.
                    if(currentID != currentProductID) {
                        IACProduct tieredProduct = _productCatalog.GetProduct(currentID);

                        tieredProduct.virtualPrice = productPrice;
                    }
                }
            }
        }
    }

}
