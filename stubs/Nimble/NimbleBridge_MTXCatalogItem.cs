// Stand-in for EA Nimble's NimbleBridge_MTXCatalogItem: one item that the store sells, as read from
// stubs/Nimble/catalog.json by NimbleBridge_MTX.
public class NimbleBridge_MTXCatalogItem
{
    public enum Type
    {
        CONSUMABLE
    }

    private readonly string _sku;
    private readonly string _title;
    private readonly string _description;
    private readonly float _price;
    private readonly string _priceWithCurrencyAndFormat;

    internal NimbleBridge_MTXCatalogItem(string sku, string title, string description, float price, string priceWithCurrencyAndFormat)
    {
        _sku = sku;
        _title = title;
        _description = description;
        _price = price;
        _priceWithCurrencyAndFormat = priceWithCurrencyAndFormat;
    }

    public string GetSku()
    {
        return _sku;
    }

    public string GetTitle()
    {
        return _title;
    }

    public string GetDescription()
    {
        return _description;
    }

    public float GetPriceDecimal()
    {
        return _price;
    }

    public string GetPriceWithCurrencyAndFormat()
    {
        return _priceWithCurrencyAndFormat;
    }
}
