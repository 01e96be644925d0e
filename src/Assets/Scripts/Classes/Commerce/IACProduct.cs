/*
 * Describes one store product that can carry a physical SKU, a virtual SKU, or both, each with a
 * regular and an on-sale price. Callers choose the kind and the sale variant through the boolean
 * flags of GetSkuIdentifier and GetPrice. IsOnSale decides whether the sale variant applies by
 * comparing the sale window with the current UTC time. A price of -1 and a timestamp of -1 serve
 * as not-set markers.
 */
using System;
using UnityEngine;

public class IACProduct {


    private string _productIdentifier;

    private string _virtualSkuIdentifier;
    private string _physicalSkuIdentifier;

    private float _price;
    private string _priceLocale;

    private float _virtualPrice;

    private string _localizedTitle;
    private string _localizedDescription;

    private string _physicalSkuIdentifierOnSale;
    private float _priceOnSale;

    private string _virtualSkuIdentifierOnSale;
    private float _virtualPriceOnSale;

    private long _saleStartTimestamp;
    private long _saleEndTimestamp;

    public Action<string> purchaseSucceedCallback;
    public Action<string> purchaseFailedCallback;

    /// <summary>
    /// Only productIdentifier is required. A null physical SKU makes the product non-physical, and
    /// the default price of -1 matches what GetPrice returns for a missing kind.
    /// </summary>
    public IACProduct(string productIdentifier, string physicalSkuIdentifier = null, float price = -1, string priceLocale = null)
    {
        if(productIdentifier == null)
            throw new UnityException("productIdentifier can NOT be null");

        _productIdentifier = productIdentifier;
        _physicalSkuIdentifier = physicalSkuIdentifier;
        _price = price;
        _priceLocale = priceLocale;

        // A value of -1 marks no sale window, so IsOnSale returns false until a start time is
        // assigned.
        _saleStartTimestamp = -1;
        _saleEndTimestamp = -1;
    }

    public string productIdentifier {
        get{ return _productIdentifier; }
    }

    public string priceLocale {
        get{ return _priceLocale; }
    }

    /// <summary>
    /// This property is write-only; the virtual SKU and virtual price are read back through
    /// GetSkuIdentifier and GetPrice with useVirtual set to true.
    /// </summary>
    public string virtualSkuIdentifier {
        set{ _virtualSkuIdentifier = value; }
    }
    public float virtualPrice{
        set{ _virtualPrice = value; }
    }

    public string localizedTitle{
        get{ return _localizedTitle; }
        set{ _localizedTitle = value; }
    }

    public string localizedDescription{
        get{ return _localizedDescription; }
        set{ _localizedDescription = value; }
    }

    public string physicalSkuIdentifierOnSale{
        get{ return _physicalSkuIdentifierOnSale; }
        set{ _physicalSkuIdentifierOnSale = value; }
    }
    
    public float priceOnSale{
        get{ return _priceOnSale; }
        set{ _priceOnSale = value; }
    }

    public string virtualSkuIdentifierOnSale{
        get{ return _virtualSkuIdentifierOnSale; }
        set{ _virtualSkuIdentifierOnSale = value;}
    }

    public float virtualPriceOnSale{
        get{ return _virtualPriceOnSale; }
        set{ _virtualPriceOnSale = value; }
    }

    public long saleStartTimestamp{
        get{ return _saleStartTimestamp; }
        set{ _saleStartTimestamp = value;}
    }

    public long saleEndTimestamp{
        get{ return _saleEndTimestamp; }
        set{ _saleEndTimestamp = value;}
    }

    private long GetTimestampInSeconds()
    {
        // Returns whole seconds since the Unix epoch in UTC, the same scale the catalog manager
        // uses when it converts sale start and end times.
        return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
    }

    public bool IsPhysicalGood()
    {
        return (_physicalSkuIdentifier != null);
    }

    public bool IsVirtualGood()
    {
        return (_virtualSkuIdentifier != null);
    }

    public bool Purchasable()
    {
        return (_physicalSkuIdentifier != null || _virtualSkuIdentifier != null);
    }

    /// <summary>
    /// Returns the chosen field directly even when that kind is not configured, whereas
    /// GetSkuIdentifier returns null unless the base SKU of the chosen kind is set.
    /// </summary>
    public string GetSkuIdentifierUnsafe(bool useVirtual = false, bool onSale = false)
    {
        if(useVirtual)
            return (onSale ? _virtualSkuIdentifierOnSale : _virtualSkuIdentifier);
        return (onSale ? _physicalSkuIdentifierOnSale : _physicalSkuIdentifier);
    }

    public string GetSkuIdentifier(bool useVirtual = false, bool onSale = false)
    {
        // The on-sale SKU is returned only when the base SKU of that kind exists, and it can still
        // be null if no sale SKU was assigned.
        if(useVirtual && IsVirtualGood())
            return (onSale ? _virtualSkuIdentifierOnSale : _virtualSkuIdentifier);
        if((!useVirtual) && IsPhysicalGood())
            return (onSale ? _physicalSkuIdentifierOnSale : _physicalSkuIdentifier);
        return null;
    }

    public float GetPrice(bool useVirtual = false, bool onSale = false)
    {
        if(useVirtual && IsVirtualGood())
            return (onSale ? _virtualPriceOnSale : _virtualPrice);
        if((!useVirtual) && IsPhysicalGood())
            return (onSale ? _priceOnSale : _price);
        return -1;
    }

    /// <summary>
    /// Both bounds are exclusive, and a negative end means the sale is open-ended. Example: with
    /// start 100 and end 200 the result is true at 150 and false at 100 or 200; with start 100 and
    /// end -1 it stays true at every time after 100.
    /// </summary>
    public bool IsOnSale()
    {
        if(_saleStartTimestamp < 0)
            return false;
        
        long current = GetTimestampInSeconds();
        if(current > _saleStartTimestamp){
            if(_saleEndTimestamp < 0 || current < _saleEndTimestamp){
                return true;
            }
        }
        return false;
    }
}
